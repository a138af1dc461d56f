namespace FenveDor
{	
	public enum HeaderForm
	{
		Short, 
		Long, 
		Texas,
	}	

	public enum SuffixType
	{
		None,
		Number,
		Date
	}
}
