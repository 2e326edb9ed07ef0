/*
 * Exposes an optional Timestamp for types that carry one.
 */
namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
	using System;

	public interface ITimestampable
	{
		DateTime? Timestamp { get; }
	}
}
