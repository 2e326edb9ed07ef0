/*
 * Exposes an optional Guid for types that can be identified by one.
 */
namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
	using System;

	public interface IByGuidIdentifiable
	{
		Guid? Guid { get; }
	}
}
