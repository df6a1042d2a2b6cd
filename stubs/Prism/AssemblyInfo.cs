// Stand-in for the XAML namespace mapping of Prism.Forms (not served).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
