/// <summary>
/// Holds one static Hashtable, Entries, which stays null until other code assigns it.
/// </summary>
internal class SharedState
{
	internal static System.Collections.Hashtable Entries;
}
