/*
 * Carries a conversion failure together with its Error, so callers can read both the error code
 * and the underlying cause.
 */
using PrinoVex.Web.Common;
using System;



#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PrinoVex.Web.MigrationHandler.Converter
{
	public class ConvertException : Exception
	{
		public readonly Error Error;

		/// <summary>
		/// If Error is null, the base exception gets no inner exception and the Error field stays
		/// null.
		/// </summary>
		public ConvertException(string Message, Error Error) : base(Message, Error?.ErrorException)
		{
			this.Error = Error;
		}
	}
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
