/*
 * Defines the header layouts and the filename suffix kinds the program chooses between.
 */
namespace FenveDor
{	
	public enum HeaderForm
	{
		Short, 
		Long, 
		Texas,
		Northeast,
	}	

	public enum SuffixType
	{
		None,
		Number,
		Date
	}
}
