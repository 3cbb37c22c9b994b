/*
 * Exception whose message is the localized text with the missing batch name filled in.
 */
using System;

namespace Optimum.Library;

class SqlBatchNotFoundException : Exception
{
	public SqlBatchNotFoundException(string sqlBatchName) : base(Resx.Optimum.Library.SqlBatchNotFoundException.xMessage.Arguments(sqlBatchName))
	{
	}
}
