/*
 * Exposes an integer Key for types identified by a numeric key.
 */
namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Model
{
	public interface IByKeyIdentifiable
	{
		int Key { get; }
	}
}
