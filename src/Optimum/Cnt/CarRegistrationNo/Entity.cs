/*
 * Defines text readers for a car's registration number and make, and a car picker with its
 * readers. The picker is typed to the car browse and detail activities. It lists its search
 * patterns in CreateSearchColumns and builds its lookup query in SqlSelect, which only returns
 * active cars joined to their default type names.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Optimum.Library;

namespace Optimum.Cnt.CarRegistrationNo
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtCarRegistrationNo", true)
		{
		}
	}
}

namespace Optimum.Cnt.CarMark
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtCarMark", true)
		{
		}
	}
}

namespace Optimum.Cnt.CarId
{
	class Editor : SqlIdEditor<Cars.Browse, Cars.Detail>
	{
		public Editor(string label) : base(label, "Cars.Id = {0}")
		{
		}

		/// <summary>
		/// Each of the first four columns holds one exact-match condition. The last column holds
		/// both an exact registration number pattern and a like pattern that matches any part of
		/// it.
		/// </summary>
		protected override List<IdEditorSearchColumn> CreateSearchColumns()
		{
			return new()
			{
				new SqlIdEditorSearchColumn<Cars.Browse, Cars.Detail>(this, "Cars.RegistrationNo = {0}"),
				new SqlIdEditorSearchColumn<Cars.Browse, Cars.Detail>(this, "Cars.Mark = {0}"),
				new SqlIdEditorSearchColumn<Cars.Browse, Cars.Detail>(this, "FlCnsTypes.Name = {0}"),
				new SqlIdEditorSearchColumn<Cars.Browse, Cars.Detail>(this, "FlTypes.Name = {0}"),
				new SqlIdEditorFinalSearchColumn<Cars.Browse, Cars.Detail>(this, "Cars.RegistrationNo = {0}", "Cars.RegistrationNo like '%' + {0} + '%'")
			};
		}

		/// <summary>
		/// Both the SqlWhere property and the sqlWhere argument get a leading "and" because the
		/// query already starts with where Cars.Active = 1. For example, an empty SqlWhere and a
		/// sqlWhere of "Cars.Id = 5" give "where Cars.Active = 1 and Cars.Id = 5".
		/// </summary>
		public override string SqlSelect(string sqlWhere)
		{
			string where = "";

			if (Tools.HasValue(SqlWhere))
				where += " and " + SqlWhere;
			if (Tools.HasValue(sqlWhere))
				where += " and " + sqlWhere;

			// The inner joins drop any car whose default type ids have no matching row.
			return Tools.Arguments(@"
					select Cars.Id, Cars.RegistrationNo Name, Cars.Mark Mark, Cars.DflFlCnsTypeId, FlCnsTypes.Name DflFlCnsTpName, Cars.DflFlTypeId, FlTypes.Name DflFlTpName,
						Cars.Active Active
					from Cars
						join FlCnsTypes on FlCnsTypes.Id = Cars.DflFlCnsTypeId
						join FlTypes on FlTypes.Id = Cars.DflFlTypeId
					where Cars.Active = 1
						{0}
					order by Cars.RegistrationNo
				", where);
		}
	}

	class Reader : IdReader<Cars.Detail>
	{
		public Reader(string label) : base(label)
		{
		}
	}
}
