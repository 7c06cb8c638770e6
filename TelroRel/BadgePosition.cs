/*
 * Enumerates nine badge placements: four corners, the center and four edge midpoints.
 */
using Xamarin.Forms;

namespace TelroRel
{
	public enum BadgePosition
	{
		PositionTopRight,
		PositionTopLeft,
		PositionBottomRight,
		PositionBottomLeft,
		PositionCenter,
		PositionTopCenter,
		PositionBottomCenter,
		PositionLeftCenter,
		PositionRightCenter
	}
}
