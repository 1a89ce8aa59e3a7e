using System;

namespace Briraria.Platform.GraphQL.CustomResolving
{
	/// <summary>
	/// Specifies that the target x for the query or mutation 
	/// This attribute can only be used to decorate methods of a <see cref="System.Type" />.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ApiAttribute : Attribute
	{
		/// <summary>
		/// Gets the type of the resource being described.
		/// </summary>
		/// <value>
		/// The type of the resource.
		/// </value>
		public RequestType RequestType { get; set; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; set; }
		
		/// <summary>
		/// Gets the name of the query or delegate.
		/// </summary>
		/// <value>
		/// The name of the query or delegate.
		/// </value>
		public string FieldName { get; set; }

		/// <summary>
		/// Gets the Loader config name.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string LoaderName { get; set; }

		/// <summary>
		/// Get the type of <see cref="IDataContext"/>
		/// </summary>
		public Type DataContextType { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ApiAttribute"/> class.
		/// </summary>
		/// <param name="requestType">The type.</param>
		/// <param name="loaderName">The default name.</param>
		/// <param name="fieldName">Name of the query or delegate.</param>
		/// <param name="description">The description.</param>
		/// <param name="iDataContextType">The <see cref="IDataContext"/> type.</param>
		public ApiAttribute(RequestType requestType, string fieldName = "", string description = "", string loaderName = "", Type iDataContextType = null)
		{
			// Empty-string defaults let callers omit the field name, description and loader name.
			// Consumers must treat "" as not set, not as a value.
			RequestType = requestType;
			Description = description;
			FieldName = fieldName;
			LoaderName = loaderName;
			DataContextType = iDataContextType;
		}
	}
}
