using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Reporting
{
	/// <summary>
	/// A category of public reports (table ADHOCREPORTCATEGORY). Row 1 is the top level: no name, its own parent.
	/// Setting ReportCategoryKey makes CategoryName and Parent follow that key (read when first asked for or renamed).
	/// </summary>
	public class AdhocReportCategory : Component, IAdhocReportCategory
	{
		private const string Source = "Ad Hoc Reporting";
		private const int TopLevel = 1;

		private static readonly ComponentMap _map = new ComponentMap("Core.Reporting", "AdhocReportCategory", "ADHOCREPORTCATEGORY")
			.Add("ReportCategoryKey", "CATKEY", typeof(int), true)
			.Add("CategoryName", "CATNAME", typeof(string), false, true)
			.Add("Parent", "CATPARENTKEY", typeof(int));

		private AdhocReportCategory _parent;
		private bool _keyChanged;

		protected override ComponentMap Map
		{
			get { return _map; }
		}

		public int ReportCategoryKey
		{
			get { return Get<int>("ReportCategoryKey"); }
			set
			{
				// Only a different key is marked as changed, so setting the same key does not
				// reload.
				if (value != ReportCategoryKey)
				{
					Set("ReportCategoryKey", value);
					_keyChanged = true;
				}
			}
		}

		public string CategoryName
		{
			get
			{
				// A pending load runs before the name is read or set, so a name that was set is
				// not overwritten by a later load.
				LoadChangedKey();
				return Get<string>("CategoryName");
			}
			set
			{
				LoadChangedKey();
				Set("CategoryName", value);
			}
		}

		/// <summary>The parent category (the top level for categories directly under it); its key is saved by Add and Update.</summary>
		public IAdhocReportCategory Parent
		{
			get
			{
				LoadChangedKey();
				// Built from the stored Parent key on first read; a loaded row or Clear drops it.
				if (_parent == null)
				{
					_parent = new AdhocReportCategory();
					_parent.CurrentUser = CurrentUser;
					_parent.ReportCategoryKey = Get<int>("Parent");
				}
				return _parent;
			}
		}

		/// <summary>By name (case-insensitive) when a name is set, else by key.</summary>
		public override Result Load()
		{
			// Reading CategoryName first runs any pending load of a changed key, so a category
			// whose key was just set is loaded by that row's name. An unnamed row, such as the top
			// level, is loaded by key.
			string name = (CategoryName ?? "").Trim();
			if (name.Length == 0)
			{
				return LoadByKey();
			}
			// The top level has no name and is excluded from name lookups.
			return LoadWhere("CATNAME = @p0 COLLATE NOCASE AND CATKEY > 1", name);
		}

		public override Result LoadByKey()
		{
			// Cleared so a later property read does not load the same key again.
			_keyChanged = false;
			return base.LoadByKey();
		}

		public override Result Add(SqliteConnection c, SqliteTransaction t)
		{
			Result outcome = CheckName(c, t);
			return outcome.IsSuccess ? base.Add(c, t) : outcome;
		}

		public override Result Update(SqliteConnection c, SqliteTransaction t)
		{
			Result outcome = CheckName(c, t);
			return outcome.IsSuccess ? base.Update(c, t) : outcome;
		}

		/// <summary>Deletes an empty category; the top level and categories that hold categories or reports stay.</summary>
		public override Result Delete(SqliteConnection c, SqliteTransaction t)
		{
			int key = ReportCategoryKey;
			if (IsNew)
			{
				return base.Delete(c, t);
			}
			// The top level is key 1; keys below it are also refused.
			if (key <= TopLevel)
			{
				return new Result(Source, -1, ResultSeverity.Error, "The top level of the categories cannot be deleted.");
			}
			// @p0 is used twice: child categories plus reports in the category, dummy rows
			// excluded.
			object used = Db.Scalar(c, t, "SELECT (SELECT COUNT(*) FROM ADHOCREPORTCATEGORY WHERE CATPARENTKEY = @p0 AND CATKEY > 1)"
				+ " + (SELECT COUNT(*) FROM ADHOCREPORT WHERE RPTCATKEY = @p0 AND RPTKEY > 1)", key);
			if (Convert.ToInt64(used) > 0)
			{
				return new Result(Source, -1, ResultSeverity.Error, "The category " + CategoryName + " still holds categories or reports.");
			}
			return base.Delete(c, t);
		}

		public override object GetProperty(string name)
		{
			// Property reads by name also run a pending load of a changed key.
			LoadChangedKey();
			return base.GetProperty(name);
		}

		public override Result Clear()
		{
			_parent = null;
			_keyChanged = false;
			return base.Clear();
		}

		/// <summary>
		/// Fills parents with the names of the ancestors of the named category, from its parent upwards (the top level
		/// excluded); isParent tells whether the category has child categories. NoDataFound when there is no such category.
		/// </summary>
		public Result GetParentCategory(string categoryName, ref List<string> parents, ref bool isParent)
		{
			AdhocReportCategory category = new AdhocReportCategory();
			category.CurrentUser = CurrentUser;
			category.CategoryName = categoryName;
			Result outcome = category.Load();
			if (outcome != Result.Success)
			{
				return outcome;
			}
			if (parents == null)
			{
				parents = new List<string>();
			}
			parents.AddRange(category.Ancestors());
			// isParent counts child categories only, not reports.
			object children = Db.Scalar("SELECT COUNT(*) FROM ADHOCREPORTCATEGORY WHERE CATPARENTKEY = @p0 AND CATKEY > 1", category.ReportCategoryKey);
			isParent = Convert.ToInt64(children) > 0;
			return outcome;
		}

		/// <summary>"Resource\Ad Hoc Reporting\&lt;ancestors from the top&gt;\&lt;CategoryName&gt;\&lt;accessName&gt;" (the top level has no name).</summary>
		public string GetAccessPath(string accessName)
		{
			List<string> parts = new List<string> { "Resource", "Ad Hoc Reporting" };
			List<string> ancestors = Ancestors();
			// Ancestors lists the nearest first; the path runs from the top down.
			ancestors.Reverse();
			parts.AddRange(ancestors);
			if (!string.IsNullOrWhiteSpace(CategoryName))
			{
				parts.Add(CategoryName);
			}
			parts.Add(accessName);
			return string.Join("\\", parts);
		}

		/// <summary>The names of the ancestors, nearest first, without the top level.</summary>
		internal List<string> Ancestors()
		{
			List<string> names = new List<string>();
			HashSet<int> seen = new HashSet<int> { ReportCategoryKey };
			// The loop stops at the top level or at a key already seen. With parents 5 → 3 → 5, it
			// stops after 3 instead of looping.
			for (IAdhocReportCategory p = Parent; p.ReportCategoryKey > TopLevel && seen.Add(p.ReportCategoryKey); p = p.Parent)
			{
				names.Add(p.CategoryName);
			}
			return names;
		}

		protected override void SyncReferences()
		{
			if (_parent != null)
			{
				// A parent key below 1 is stored as the top level.
				Set("Parent", _parent.ReportCategoryKey < TopLevel ? TopLevel : _parent.ReportCategoryKey);
			}
		}

		protected override void OnLoaded(DataRow row)
		{
			_parent = null;
			_keyChanged = false;
		}

		private void LoadChangedKey()
		{
			if (_keyChanged)
			{
				// Cleared before the load, so a property read during the load does not start it
				// again.
				_keyChanged = false;
				base.LoadByKey();
			}
		}

		/// <summary>A category needs a name that no other category has.</summary>
		private Result CheckName(SqliteConnection c, SqliteTransaction t)
		{
			string name = (CategoryName ?? "").Trim();
			if (name.Length == 0)
			{
				return new Result(Source, -1, ResultSeverity.Error, "Enter a name for the category.");
			}
			object same = Db.Scalar(c, t, "SELECT COUNT(*) FROM ADHOCREPORTCATEGORY WHERE CATNAME = @p0 COLLATE NOCASE AND CATKEY <> @p1", name,
				IsNew ? 0 : ReportCategoryKey);
			if (Convert.ToInt64(same) > 0)
			{
				return new Result(Source, -1, ResultSeverity.Error, "Category " + name + " already exists.");
			}
			return Result.Success;
		}
	}

	/// <summary>Categories (without the top level row), by name; Parent limits them to the children of one category.</summary>
	public class AdhocReportCategoryCollection : ComponentCollection<AdhocReportCategory>, IAdhocReportCategoryCollection
	{
		private int _parent;

		public AdhocReportCategoryCollection()
		{
			SetOrderBy("CategoryName", OrderByDirection.Ascending);
		}

		/// <summary>The key of the parent category (1 = the top level); 0 = every category.</summary>
		public int Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public Result Load()
		{
			// A Parent of 0 or below loads every category; the top-level row is always left out.
			if (_parent > 0)
			{
				return LoadWhere("CATPARENTKEY = @p0 AND CATKEY > 1", _parent);
			}
			return LoadWhere("CATKEY > 1");
		}
	}
}
