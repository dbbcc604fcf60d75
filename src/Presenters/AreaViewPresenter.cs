/*
 * Reads the area list from areas.json in streaming assets, shows the background for the current
 * round's area, and swaps it whenever the round moves into a different area.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using MiniJSON;

public class AreaViewPresenter : GameModelPresenterBase
{
	private const int ROUNDS_PER_AREA = 5;

	public NextLevelView view;

	AreaInfo[] areas;

	protected override IDisposable OnLoaded(GameModel model)
	{
		var lines = StreamingAssetsReader.ReadLines ("areas.json");
		var json = string.Join (string.Empty, lines.ToArray ());

		List<object> areaJsonObject = (List<object>)Json.Deserialize (json);
		areas = areaJsonObject.Select (obj => ParseAreaInfo ((Dictionary<string, object>)obj)).ToArray ();

		var currentAreaInfo = areas[AreaIndexForRound (model.StageProgress.Round.Value, areas.Length)];
		view.SetBg (currentAreaInfo.LandscapeResourcePath, currentAreaInfo.GroundResourcePath, currentAreaInfo.ThumbnailResourcePath, currentAreaInfo.AreaName);

		// The first value is the area already shown by SetBg, so it is skipped;
		// DistinctUntilChanged limits later calls to actual area changes.
		return model.StageProgress.Round
			.Select (r => AreaIndexForRound (r, areas.Length))
			.DistinctUntilChanged ()
			.Skip (1)
			.Subscribe (index => {
				var areaInfo = areas[index];
				view.ChangeBg (areaInfo.LandscapeResourcePath, areaInfo.GroundResourcePath, areaInfo.ThumbnailResourcePath, areaInfo.AreaName);
			});
	}

	/// <summary>
	/// Each area lasts five rounds and the list wraps: rounds 1–5 give 0 and round 6 gives 1, and
	/// with 3 areas round 16 gives (15/5)%3 = 0.
	/// </summary>
	static int AreaIndexForRound(int round, int areaCount)
	{
		return ((round - 1) / ROUNDS_PER_AREA) % areaCount;
	}


	/// <summary>
	/// A missing key throws KeyNotFoundException, and a non-string value fails the cast.
	/// </summary>
	static AreaInfo ParseAreaInfo(Dictionary<string, object> dict)
	{
		AreaInfo info = new AreaInfo ();
		info.AreaName = (string)dict ["name"];
		info.ThumbnailResourcePath = (string)dict["thumbnail"];
		info.LandscapeResourcePath = (string)dict ["landscape"];
		info.GroundResourcePath = (string)dict ["ground"];
		return info;
	}

}

public class AreaInfo
{
	public string AreaName;
	public string ThumbnailResourcePath;
	public string LandscapeResourcePath;
	public string GroundResourcePath;
}
