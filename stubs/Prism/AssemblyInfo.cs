// Stand-in for the XAML namespace mapping of Prism.Forms / Prism.Unity.Forms (not served).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Unity")]
