/*
 * String and CodeDom helpers for building generated resolver code. The middleware helpers share
 * parameter-name constants, so a snippet from GenerateMiddlewareArgs(entityType) refers to exactly
 * the parameters that AddMiddlewareParameters declares.
 */
using System;
using System.CodeDom;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.TypeAdapters;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
	public static class VariousCodeGenerator
	{
		public const string MiddlewareServiceProviderParam = "serviceProvider";

		public const string MiddlewareContextBaseParam = "baseContextData";

		public const string LoaderConfigNameParam = "loaderConfigName";

		public const string LoadAsync = nameof(LoadAsync);

		/// <summary>
		/// Builds a chain prefix ending in a dot for the caller to append to, e.g. PK (Id, Code)
		/// gives "OrderBy(x =&gt; x.Id).ThenBy(x =&gt; x.Code).". With no PK properties it returns
		/// an empty string, leaving the chain unchanged.
		/// </summary>
		public static string GenerateOrderByPK(this EntityAdapter entity)
		{
			var orderByPkCode = String.Empty;

			if (entity.PK.Properties.Count > 0)
			{
				orderByPkCode = $"OrderBy(x => x.{entity.PK.Properties[0].Name}).";

				var propertiesExceptFirst = entity.PK.Properties.Skip(1);

				foreach (var pkProp in propertiesExceptFirst)
				{
					orderByPkCode += $"ThenBy(x => x.{pkProp.Name}).";
				}
			}

			return orderByPkCode;
		}

		/// <summary>
		/// With entityType "Order" and the constant names this yields "serviceProvider, new
		/// QueryContext&lt;Order&gt;(baseContextData)".
		/// </summary>
		public static string GenerateMiddlewareArgs(string serviceProviderVarName, string baseContextVarName, string entityType)
		{
			return serviceProviderVarName + ", new QueryContext<" + entityType + ">(" + baseContextVarName + ")";
		}

		public static string GenerateMiddlewareArgs(string entityType)
		{
			return GenerateMiddlewareArgs(MiddlewareServiceProviderParam, MiddlewareContextBaseParam, entityType);
		}

		public static void AddMiddlewareParameters(this CodeMemberMethod method)
		{
			method.Parameters.Add(new CodeParameterDeclarationExpression("IServiceProvider", MiddlewareServiceProviderParam));
			method.Parameters.Add(new CodeParameterDeclarationExpression("IMiddlewareContext", MiddlewareContextBaseParam));
		}

		public static CodeSnippetExpression CreateLoaderConfigRuntimeNameArgument(string loaderConfigCodeToGetName)
		{
			// Produces a named argument, e.g. "loaderConfigName: cfg.Name", so it can sit anywhere
			// in a call's argument list.
			return new CodeSnippetExpression(LoaderConfigNameParam + ": " + loaderConfigCodeToGetName);
		}

		public static string DataLoader_Load(string args = "")
		{
			return LoadAsync + "(" + args + ")";
		}

		/// <summary>
		/// Without a type name the non-generic result interface is returned.
		/// </summary>
		public static string ResolverReturnType(string type = null)
		{
			if(type.HasValue())
			{
				return "IDataLoaderResult<" + type + ">";
			}
			return "IDataLoaderResult";
		}
	}
}
