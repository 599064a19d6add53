using System;
using System.Data;

namespace Project.LanteRia.SAP.FI
{
	/// <summary>
	/// One row per day of actual work of an assignment: the project, the task, the enterprise
	/// resource, the day (yyyyMMddHHmmss), the work, and the SAP ID that SumActuals assigns.
	/// </summary>
	public class ActualsDataTable : DataTable
	{
		public ActualsDataTable() : base("Actuals")
		{
			Columns.Add("ProjectID", typeof(int));
			Columns.Add("TaskUID", typeof(int));
			Columns.Add("ResourceEUID", typeof(int));
			Columns.Add("Day", typeof(string));
			Columns.Add("Value", typeof(double));
			Columns.Add("SAPID", typeof(string));
		}
	}
}
