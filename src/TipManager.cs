/*
 * Supplies loading-screen tip strings by index. The Tip enum's values index s_tipList, and Max
 * marks the count of real tips.
 */
using UnityEngine;

public class TipManager
{
	static string[]	s_tipList			=
	{
		"Drag and Hold to Steer."
	,	"Steering is less effective in the air."
	,	"Treasure Chests contain powerups and points!"
	,	"Check out the selection of vehicles in the garage!"
	,	"Tap the map to explore a new world!"
	,	"The higher you climb the tougher the Challenges!"
	,	"Want to see how you rank?  Check the Leaderboard!"
	,	"How many Achievements do you have?  Tap the Star!"
	,	"Release your Hold to straighten your vehicle."
	,	""
	};

	public enum	Tip
	{
		DragAndHold
	,	AirSteering
	,	Pickups
	,	Vehicles
	,	Worlds
	,	Challenges
	,	Leaderboards
	,	Achievements
	,	ReleaseTouch
	,	Max
	}

	public static string	GetRandomTip()
	{
		// Random.Range with int bounds excludes the maximum, so this picks 0 to Max − 1 and never
		// selects the entry at index Max.
		int		nId	= Random.Range( 0, ( int )Tip.Max );

		return s_tipList[ nId ];
	}

	public static int		GetRandomTipId()
	{
		int		nId	= Random.Range( 0, ( int )Tip.Max );

		return nId;
	}

	public static string	GetTip( Tip eId )
	{
		int nId	= ( int )eId;

		return GetTip( nId );
	}

	public static string	GetTip( int nId )
	{
		// Returns string.Empty for any index outside the enum's tips instead of throwing.
		if ( nId < 0 || nId >= ( int )Tip.Max )
		{
			return string.Empty;
		}

		return s_tipList[ nId ];
	}

}
