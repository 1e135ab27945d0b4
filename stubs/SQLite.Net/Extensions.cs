// Stands in for SQLiteNetExtensions and SQLiteNetExtensionsAsync (SQLiteNetExtensions.Extensions,
// SQLiteNetExtensionsAsync.Extensions): reads and writes the OneToMany, ManyToOne and ManyToMany relations the models
// declare, through sqlite-net. Loading fills one level; a missing key gives null. Writing an element replaces its row,
// stores its OneToMany children (dropping the ones no longer listed) where the relation is marked CascadeInsert and the
// call is recursive, and rewrites its ManyToMany join rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
	public static class ReadWriteOperations
	{
		public static T FindWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
		{
			var element = conn.Find<T>(pk);
			if (element != null)
				conn.GetChildren(element);
			return element;
		}

		public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
		{
			var elements = filter == null ? conn.Table<T>().ToList() : conn.Table<T>().Where(filter).ToList();
			foreach (var element in elements)
				conn.GetChildren(element);
			return elements;
		}

		public static void GetChildren(this SQLiteConnection conn, object element)
		{
			var type = element.GetType();
			foreach (var p in type.GetRuntimeProperties())
			{
				if (p.GetCustomAttribute<OneToManyAttribute>() != null)
				{
					var childType = p.PropertyType.GetGenericArguments()[0];
					var child = conn.GetMapping(childType);
					var list = (IList)Activator.CreateInstance(p.PropertyType);
					foreach (var c in conn.Query(child, $"select * from \"{child.TableName}\" where \"{Column(conn, ForeignKey(childType, type))}\" = ?", PrimaryKey(conn, element)))
						list.Add(c);
					p.SetValue(element, list);
				}
				else if (p.GetCustomAttribute<ManyToOneAttribute>() != null)
				{
					var key = ForeignKey(type, p.PropertyType).GetValue(element);
					p.SetValue(element, key == null ? null : conn.Find(key, conn.GetMapping(p.PropertyType)));
				}
				else if (p.GetCustomAttribute<ManyToManyAttribute>() is ManyToManyAttribute m)
				{
					var childType = p.PropertyType.GetGenericArguments()[0];
					var child = conn.GetMapping(childType);
					var join = conn.GetMapping(m.IntermediateType);
					var list = (IList)Activator.CreateInstance(p.PropertyType);
					foreach (var c in conn.Query(child, $"select * from \"{child.TableName}\" where \"{child.PK.Name}\" in (select \"{Column(conn, ForeignKey(m.IntermediateType, childType))}\" from \"{join.TableName}\" where \"{Column(conn, ForeignKey(m.IntermediateType, type))}\" = ?)", PrimaryKey(conn, element)))
						list.Add(c);
					p.SetValue(element, list);
				}
			}
		}

		public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
		{
			var type = element.GetType();
			var pk = PrimaryKey(conn, element);
			conn.InsertOrReplace(element);
			foreach (var p in type.GetRuntimeProperties())
			{
				if (!(p.GetValue(element) is IEnumerable children))
					continue;
				if (recursive && p.GetCustomAttribute<OneToManyAttribute>()?.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert) == true)
				{
					var childType = p.PropertyType.GetGenericArguments()[0];
					var child = conn.GetMapping(childType);
					var fk = ForeignKey(childType, type);
					conn.Execute($"delete from \"{child.TableName}\" where \"{Column(conn, fk)}\" = ?", pk);
					foreach (var c in children)
					{
						fk.SetValue(c, pk);
						if (child.PK.IsAutoInc)
							conn.Insert(c);
						else
							conn.InsertOrReplace(c);
					}
				}
				else if (p.GetCustomAttribute<ManyToManyAttribute>() is ManyToManyAttribute m)
				{
					var ownFk = ForeignKey(m.IntermediateType, type);
					var otherFk = ForeignKey(m.IntermediateType, p.PropertyType.GetGenericArguments()[0]);
					conn.Execute($"delete from \"{conn.GetMapping(m.IntermediateType).TableName}\" where \"{Column(conn, ownFk)}\" = ?", pk);
					foreach (var c in children)
					{
						var row = Activator.CreateInstance(m.IntermediateType);
						ownFk.SetValue(row, pk);
						otherFk.SetValue(row, PrimaryKey(conn, c));
						conn.Insert(row);
					}
				}
			}
		}

		static PropertyInfo ForeignKey(Type owner, Type target)
		{
			return owner.GetRuntimeProperties().First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);
		}

		static string Column(SQLiteConnection conn, PropertyInfo p)
		{
			return conn.GetMapping(p.DeclaringType).FindColumnWithPropertyName(p.Name).Name;
		}

		static object PrimaryKey(SQLiteConnection conn, object element)
		{
			return conn.GetMapping(element.GetType()).PK.GetValue(element);
		}
	}
}

namespace SQLiteNetExtensionsAsync.Extensions
{
	using SQLiteNetExtensions.Extensions;

	public static class ReadWriteOperations
	{
		public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
		{
			return conn.FindWithChildrenAsync<T>(pk, recursive);
		}

		public static async Task<T> FindWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
		{
			var element = default(T);
			await conn.RunInTransactionAsync(c => element = c.FindWithChildren<T>(pk, recursive));
			return element;
		}

		public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
		{
			List<T> elements = null;
			await conn.RunInTransactionAsync(c => elements = c.GetAllWithChildren(filter, recursive));
			return elements;
		}

		public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
		{
			return conn.RunInTransactionAsync(c => c.InsertOrReplaceWithChildren(element, recursive));
		}
	}
}
