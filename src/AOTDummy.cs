/*
 * Holds one static method whose only content is an unassigned local of a closed generic dictionary
 * type.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSONSS;

public class AOTDummy
{
	public static void Dummy()
	{
		Dictionary<int, SSChunkData<IList>> chunks;
	}
}
