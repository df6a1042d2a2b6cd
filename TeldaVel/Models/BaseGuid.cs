/*
 * Gives each stored model a Guid primary key and an optional pending operation, and resolves its
 * table name, a Table attribute's name winning over the class name; BaseGuidName adds a name
 * capped at 20 characters.
 */
using System;
using System.Reflection;
using TeldaVel.Services;
using SQLite;
using Prism.Mvvm;

namespace TeldaVel.Models
{
    public abstract class BaseGuid : BindableBase
    {
        [PrimaryKey]
        public Guid ID { get; set; }

        public DataOperations? PendingOperation { get; set; }

        [Ignore]
        public string TableName
        {
            get
            {
                string strValue = GetType().Name;
                // Example: GroundMeasurement carries [Table("GroundMeasurements")], so it yields
                // "GroundMeasurements"; a class without the attribute keeps its own type name.
                TableAttribute taValue = GetType().GetTypeInfo().GetCustomAttribute(typeof(TableAttribute)) as TableAttribute;
                if (taValue != null)
                    strValue = taValue.Name;

                return strValue;
            }
        }
    }

    public class BaseGuidName : BaseGuid
    {
        [MaxLength(20)]
        public string Name { get; set; }
    }
}
