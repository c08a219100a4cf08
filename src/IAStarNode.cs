/*
 * Contract for graph nodes: each lists its neighbours and prices moves.
 */
using System.Collections.Generic;

public interface IAStarNode
{
	IEnumerable<IAStarNode> GetConnectedNodes();
	float CalculateMoveCost(IAStarNode node);
}
