namespace DNA
{
	public static partial class DNATrackingManager
	{
		/// <summary>
		/// Marks a struct held in an event's field: its own fields are written into the event,
		/// each key prefixed with the holding field's name.
		/// </summary>
		public interface IDNAEventSubStruct
		{
		}
	}
}
