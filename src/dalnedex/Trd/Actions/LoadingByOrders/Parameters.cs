/*
 * Parameter screen that takes an order date and an employee. The date defaults to today, and the
 * employee defaults to the one whose Code equals the server login name, with choices limited to
 * employees who own a store. Saving checks on the server that the employee has exactly one store
 * and that the date has an active order there containing at least one article with Product = 1.
 * Only then does it open the order list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Optimum.Library;
using static Optimum.Settings;

namespace dalnedex.Trd.Actions.LoadingByOrders
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	[Permission("LoadingByOrders")]
	class Parameters : PageActivity, ISave
	{
		General general = new General();

		public Parameters() : base(false) { }

		protected override List<Page> CreatePages()
		{
			return new List<Page>() { general };
		}

		protected override void SetData()
		{
		}

		protected override void ProcessSave()
		{
			base.ProcessSave();

			// The query returns 1 or 0, and a null or false result stops the save with an error.
			var exists = Tools.ToBool(Tools.GetDataCell(Tools.Arguments(@"
						begin try
							declare @Date dtDate = {0}, @EmployeeId dtEmployeeId = {1}, @EmpStoreId dtStoreId

							select @EmpStoreId = Id
							from Stores
							where EmployeeId = @EmployeeId

							if @EmpStoreId is null
								raiserror ('Duomenų bazėje nėra nurodyto darbuotojo sandėlio.', 16, 1)

							if exists(select count(*) from Stores where EmployeeId = @EmployeeId having count(*) > 1)
								raiserror ('Duomenų bazėje yra daugiau nei vienas nurodyto darbuotojo sandėlys.', 16, 1)

							select iif
								(
									exists
										(
											select *
											from Orders T1
											where T1.Date = @Date
												and T1.StoreId = @EmpStoreId
												and T1.Active = 1
												and exists
													(
														select *
														from OrdArticles F1
															join Articles F2 on F2.Id = F1.ArticleId
														where F1.OrderId = T1.Id
															and F2.Product = 1
													)
										),
									1,
									0
								)
						end try
						begin catch
							execute spErrHandler
						end catch
					", general.date.SqlValue, general.employeeId.SqlValue), Optimum.Settings.Server));

			if (!exists.HasValue || !exists.Value)
				throw new Exception("Nurodytus filtrus atitinkančių dokumentų duomenų bazėje nėra.");

			// The double Value assumes both editors are filled. SetData is empty here, so the save
			// handler passed to Execute does nothing.
			Execute.Show(this, general.date.Value.Value, general.employeeId.Value.Value, null, SetData, null);
		}

		public class General : Page
		{
			public Optimum.Date.Editor date = new Optimum.Date.Editor("Užsakymų data") { Value = DateTime.Today };
			/// <summary>
			/// Stays null when no employee Code equals the login name.
			/// </summary>
			public Optimum.Org.EmployeeId.Editor employeeId = new Optimum.Org.EmployeeId.Editor("Darbuotojas") { Value = Tools.ToInt(Tools.GetDataCell("select Id from Employees where Code = suser_sname()", Optimum.Settings.Server)), SqlWhere = "exists (select * from Stores where EmployeeId = Employees.Id)" };

			public General() : base(Texts.general) { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(date));
				AddFragment(new Entry(employeeId));
			}
		}
	}
}
