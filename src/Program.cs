/// <summary>
/// Declares no members; this file holds no entry point logic.
/// </summary>
internal class Program
{
}
