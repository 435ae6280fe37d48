/*
 * Three values naming a snake item's kind: head, segment or tail.
 */
namespace Game
{
	public enum eSnakeItemType
	{
		Head,
		Segment,
		Tail
	}
}
