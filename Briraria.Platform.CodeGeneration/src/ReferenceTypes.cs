/*
 * Holds a default list of assembly-qualified type names, each written as "Namespace.Type,
 * Assembly", covering GraphQL, Entity Framework Core with its PostgreSQL, Oracle and SQL Server
 * providers, Oracle data access, caching, annotations, LINQ and claims.
 */
namespace Briraria.Platform.CodeGeneration
{
	public static class ReferenceTypes
	{
		/// <summary>
		/// Entries are plain strings, so a misspelled namespace or assembly is not caught by the
		/// compiler; IDataLoader`1 uses the reflection form for a generic type with one type
		/// parameter.
		/// </summary>
		public static readonly string[] Default = new[]
		{
			"Briraria.Platform.GraphQL.Exceptions.MutationException, Briraria.Platform.GraphQL", "Briraria.Platform.GraphQL.Services.Queries.BaseQuery, Briraria.Platform.GraphQL.Services", "Briraria.Platform.Metadata.DataType, Briraria.Platform.Metadata", "Briraria.Platform.Storage.IDbContext, Briraria.Platform.Storage", "GraphQL.ExecutionError, GraphQL", "GraphQL.DataLoader.IDataLoader`1, GraphQL.DataLoader", "Microsoft.EntityFrameworkCore.DbContext, Microsoft.EntityFrameworkCore", "Microsoft.EntityFrameworkCore.NpgsqlModelBuilderExtensions, Npgsql.EntityFrameworkCore.PostgreSQL", "Microsoft.EntityFrameworkCore.OracleModelBuilderExtensions, Oracle.EntityFrameworkCore", "Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions, Microsoft.EntityFrameworkCore.SqlServer", "Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions, Microsoft.EntityFrameworkCore.Relational", "Microsoft.Extensions.Caching.Memory.IMemoryCache, Microsoft.Extensions.Caching.Abstractions", "Oracle.ManagedDataAccess.Types.INullable, Oracle.ManagedDataAccess", "System.ComponentModel.DataAnnotations.RequiredAttribute, System.ComponentModel.Annotations", "System.Linq.IQueryable, System.Linq.Expressions", "System.Linq.Queryable, System.Linq.Queryable", "System.Security.Claims.ClaimsPrincipal, System.Security.Claims", "Microsoft.EntityFrameworkCore.OwnedAttribute, Microsoft.EntityFrameworkCore.Abstractions", "NpgsqlTypes.NpgsqlTsVector, Npgsql"
		};
	}
}
