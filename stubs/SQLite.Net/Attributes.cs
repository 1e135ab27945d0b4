// Stands in for the attributes of SQLite.Net-PCL (SQLite.Net.Attributes) and SQLiteNetExtensions
// (SQLiteNetExtensions.Attributes). Relationship properties derive from sqlite-net's Ignore so they are not columns;
// foreign keys derive from its Indexed so they get an index.
using System;

namespace SQLite.Net.Attributes
{
	public class IgnoreAttribute : global::SQLite.IgnoreAttribute { }
}

namespace SQLiteNetExtensions.Attributes
{
	public abstract class RelationshipAttribute : global::SQLite.IgnoreAttribute { }

	[Flags]
	public enum CascadeOperation
	{
		CascadeInsert = 1 << 2
	}

	public class OneToManyAttribute : RelationshipAttribute
	{
		public CascadeOperation CascadeOperations { get; set; }
	}

	public class ManyToOneAttribute : RelationshipAttribute { }

	public class ManyToManyAttribute : RelationshipAttribute
	{
		public ManyToManyAttribute(Type intermediateType)
		{
			IntermediateType = intermediateType;
		}

		public Type IntermediateType { get; }
	}

	public class ForeignKeyAttribute : global::SQLite.IndexedAttribute
	{
		public ForeignKeyAttribute(Type foreignType)
		{
			ForeignType = foreignType;
		}

		public Type ForeignType { get; }
	}
}
