using System;

namespace Briraria.Platform.GraphQL.CustomResolving
{
    /// <summary>
    /// Specifies that the target class contains api custom methods. 
    /// This attribute can only be used to decorate a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ApiClassAttribute : Attribute
    {
        /// <summary>
        /// Optional data context type; it stays null when the parameterless constructor is used.
        /// </summary>
        public Type DataContextType { get; set; }

        public ApiClassAttribute()
        {

        }

        public ApiClassAttribute(Type dataContextType)
        {
            DataContextType = dataContextType;
        }
    }
}
