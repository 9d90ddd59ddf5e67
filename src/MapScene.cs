/*
 * Start picks the level to show and looks up its zone and map, then LoadMap builds the map art and
 * its pillows before anything else runs. pillowsByLevel and maxY, filled there, are read
 * afterwards by the camera placement, the player label check, the kitten path and the public
 * lookups, so these steps must follow LoadMap. The orientation handler is subscribed in Start and
 * removed in OnDestroy, and on each orientation change the camera is placed again.
 */
using System.Collections.Generic;
using PFExtensions;
using UnityEngine;

/// <summary>
/// The map: the art of the map that holds the level to show, a pillow per level of its zones with
/// the friends who stand there, the player's label hopping up to the current level, the CatchMe
/// kitten, the camera on the level, and the map UI's change-map buttons and cat tutorial.
/// </summary>
public class MapScene : BaseScene
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points to this scene, so a newer
    /// map scene's instance is not wiped.
    /// </summary>
    public static MapScene instance { get; private set; }

    /// <summary>
    /// Level to centre on when the map opens; 0 means the current unlocked level.
    /// </summary>
    public static int toLevelId;
    public static MapLastPosition lastPosition;

    /// <summary>
    /// Vertical distance between two pillows, and their shift to the sides, in map units.
    /// </summary>
    public const float PILLOW_STEP_Y = 150f;
    public const float PILLOW_SHIFT_X = 120f;

    [SerializeField]
    private GameObject pillowPrefab;
    [SerializeField]
    private GameObject mapFriendPrefab;
    [SerializeField]
    private GameObject playerLabelPrefab;
    [SerializeField]
    private GameObject kittenPrefab;

    public ZoneLibItem currentZone { get; private set; }
    /// <summary>
    /// Highest pillow y seen while laying out, starting at 0. The camera uses it as its upper
    /// bound.
    /// </summary>
    public float maxY { get; private set; }

    private MapLibItem currentMap;
    private GameObject mapObject;
    private readonly Dictionary<int, MovieClip> mapClips = new Dictionary<int, MovieClip>();
    /// <summary>
    /// pillowsByOrder keeps each map's pillows in layout order under the map's order.
    /// pillowsByLevel maps each level id to its pillow, and a repeated id keeps the last one.
    /// </summary>
    private readonly Dictionary<int, List<Pillow>> pillowsByOrder = new Dictionary<int, List<Pillow>>();
    private readonly Dictionary<int, Pillow> pillowsByLevel = new Dictionary<int, Pillow>();
    private MapLeapfrog leapfrog;

    protected override void Awake()
    {
        instance = this;
    }

    protected override void Start()
    {
        GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;

        // A toLevelId of 0 or less, or one the library does not know, falls back to the current
        // unlocked level.
        LevelLibItem level = toLevelId > 0 ? LevelLibrary.instance.GetItem(toLevelId) : null;
        if (level == null)
            level = UserData.instance.CurrentUnlockedLevel;

        currentZone = ZoneLibrary.instance.GetByLevel(level.id);
        currentMap = MapLibrary.instance.GetByZone(currentZone.id);
        LoadMap(currentMap);

        // These steps read the pillows and maxY, so they must come after LoadMap.
        PlaceCamera(level);
        UpdateChangeMapButtons();

        leapfrog = new MapLeapfrog(this);
        // The label only appears when the current unlocked level has a pillow on this map. An
        // existing Ballistics component on the prefab is reused, otherwise one is added.
        if (playerLabelPrefab != null && pillowsByLevel.ContainsKey(UserData.instance.CurrentUnlockedLevel.id))
        {
            GameObject labelObject = PrefabHelper.InstantiatePrefab(playerLabelPrefab, mapObject);
            leapfrog.StartLeapfrog(labelObject.GetComponent<Ballistics>() ?? labelObject.AddComponent<Ballistics>());
        }

        TryStartCatchMe();
        MapUI.instance.TryShowCatTutorial();
        GlobalSceneManager.instance.HideSplash();
    }

    protected override void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
        if (instance == this)
            instance = null;
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        // This always recentres on the current unlocked level, not the level opened through
        // toLevelId. A lastPosition taken in the new orientation still takes precedence.
        PlaceCamera(UserData.instance.CurrentUnlockedLevel);
    }

    /// <summary>
    /// Loads the map art (Resources/Maps/map_&lt;order&gt;/map) and lays out one pillow per level of the
    /// map's zones, bottom to top in zone order.
    /// </summary>
    private void LoadMap(MapLibItem map)
    {
        GameObject art = Resources.Load<GameObject>("Maps/map_" + map.order + "/map");
        // Without art, an empty "map" object still gives the pillows a parent. In that case
        // mapClips gets null for this order if no MovieClip is found.
        mapObject = art != null ? PrefabHelper.InstantiatePrefab(art, gameObject) : new GameObject("map");
        mapObject.transform.SetParent(transform, false);
        mapClips[map.order] = mapObject.GetComponentInChildren<MovieClip>();

        // The same bundle is passed to every pillow on this map.
        BundleLibItem bundle = BundleLibrary.instance.GetItemByMap(map.id);
        List<Pillow> pillows = new List<Pillow>();
        int index = 0;
        // index runs on across zones, so the zigzag goes on unbroken from one zone to the next.
        // Unknown zones and levels are skipped without using up an index.
        foreach (int zoneId in map.zones)
        {
            ZoneLibItem zone = ZoneLibrary.instance.GetItem(zoneId);
            if (zone == null)
                continue;

            foreach (int levelId in zone.levels)
            {
                LevelLibItem level = LevelLibrary.instance.GetItem(levelId);
                if (level == null)
                    continue;

                GameObject go = pillowPrefab != null ? PrefabHelper.InstantiatePrefab(pillowPrefab, mapObject) : new GameObject("Pillow");
                go.name = "Pillow_" + level.id;
                go.transform.SetParent(mapObject.transform, false);
                // Even indexes go left and odd ones go right, one step higher each time: index 0
                // at (-120, 0), 1 at (120, 150), 2 at (-120, 300).
                go.transform.localPosition = new Vector3(index % 2 == 0 ? -PILLOW_SHIFT_X : PILLOW_SHIFT_X, index * PILLOW_STEP_Y, 0f);
                Pillow pillow = go.GetComponent<Pillow>() ?? go.AddComponent<Pillow>();
                pillow.Load(level, bundle);
                pillows.Add(pillow);
                pillowsByLevel[level.id] = pillow;
                maxY = Mathf.Max(maxY, go.transform.localPosition.y);

                PlaceFriends(pillow);
                index++;
            }
        }
        pillowsByOrder[map.order] = pillows;
    }

    private void PlaceFriends(Pillow pillow)
    {
        // Friends are only placed on map-type levels, and they are looked up by dot rather than by
        // level id.
        if (mapFriendPrefab == null || !pillow.level.isUsualType)
            return;

        List<FriendData> friends = FriendsManager.GetByLevel(pillow.level.dotID);
        if (friends == null)
            return;

        for (int i = 0; i < friends.Count; i++)
        {
            GameObject go = PrefabHelper.InstantiatePrefab(mapFriendPrefab, pillow.gameObject);
            // Friends line up 20 units apart, 85 units above the pillow: the third friend (i = 2)
            // sits at (40, 85).
            go.transform.localPosition = new Vector3(i * 20f, 85f, 0f);
            (go.GetComponent<MapFriend>() ?? go.AddComponent<MapFriend>()).Load(friends[i], i);
            pillow.AddMapFriendLabelAnimator(go.GetComponentInChildren<Animator>());
        }
    }

    /// <summary>
    /// The last position is kept only for the orientation it was taken in; otherwise the camera
    /// goes to the level's pillow, within the map's height.
    /// </summary>
    private void PlaceCamera(LevelLibItem level)
    {
        Transform cam = GlobalSceneManager.instance.mainCamera.transform;
        // A saved position wins over the level, but only in the orientation it was taken in.
        if (lastPosition != null && lastPosition.mapOrientation == Screen.orientation)
        {
            cam.localPosition = lastPosition.mapPosition;
            return;
        }

        Pillow pillow;
        // For a level with no pillow on this map the camera stays where it is. Only y changes; x
        // and z keep their values.
        if (pillowsByLevel.TryGetValue(level.id, out pillow))
        {
            Vector3 pos = cam.localPosition;
            pos.y = Mathf.Clamp(pillow.transform.localPosition.y, 0f, maxY);
            cam.localPosition = pos;
        }
    }

    private void UpdateChangeMapButtons()
    {
        MapUI ui = MapUI.instance;
        ui.SetNextAndPreviousMapsAvailability(currentMap.order);

        MapLibItem next = MapLibrary.instance.GetByOrder(currentMap.order + 1);
        // The next button needs the next map's first zone to be available and its needs met by the
        // player. It carries that zone's first level.
        bool showNext = next != null && next.zones.Count > 0 && ui.CheckMapAvailability(next.zones[0])
            && ZoneLibrary.instance.GetItem(next.zones[0]).needs.TestIsPlayerMeets(UserData.instance);
        ui.TryShowChangeMapBtn(true, showNext, showNext ? ZoneLibrary.instance.GetItem(next.zones[0]).levels[0] : 0);

        MapLibItem previous = MapLibrary.instance.GetByOrder(currentMap.order - 1);
        // The previous button checks only availability, not needs. It carries the last level of
        // the previous map's last zone.
        bool showPrevious = previous != null && previous.zones.Count > 0 && ui.CheckMapAvailability(previous.zones[0]);
        ui.TryShowChangeMapBtn(false, showPrevious, showPrevious ? previous.LastZone.levels[previous.LastZone.levels.Count - 1] : 0);
    }

    /// <summary>
    /// A chase starts when none runs and the cooldown is over: the kitten runs from the current
    /// level to the one level_count levels ahead, and is caught by winning that level in time.
    /// </summary>
    private void TryStartCatchMe()
    {
        UserCatchMeData catchMe = UserData.instance.catchMe;
        CatchMeLibItem settings = CatchMeManager.Instance.GetSettings();
        if (kittenPrefab == null || settings == null)
            return;

        // The cooldown is checked first, so a finished cooldown can let a new chase start in the
        // same call.
        catchMe.CheckIfCooldownFinished();
        if (catchMe.IsCooldown)
            return;

        // A running chase whose time is up is stamped as ended and put into cooldown, and no
        // kitten is shown.
        if (catchMe.IsStarted && !catchMe.IsTimeLeft())
        {
            catchMe.ChaseEndTime = PFExtension.GetTimestamp();
            catchMe.IsCooldown = true;
            return;
        }

        int currentDot = UserData.instance.CurrentUnlockedLevel.dotID;
        if (!catchMe.IsStarted)
        {
            catchMe.IsStarted = true;
            catchMe.ChaseStartTime = PFExtension.GetTimestamp();
            catchMe.LevelsLeft = settings.level_count;
            // With the current dot 10 and level_count 3, the target is 12 and the path holds dots
            // 10, 11 and 12. Only dots that have a pillow on this map are added.
            catchMe.TargetLevel = currentDot + settings.level_count - 1;
            catchMe.KittenPath.Clear();
            for (int dot = currentDot; dot <= catchMe.TargetLevel; dot++)
            {
                Pillow pillow = GetUsualPillow(dot);
                if (pillow != null)
                    catchMe.KittenPath[dot] = pillow.transform.localPosition;
            }
            // A path of fewer than two points gives the kitten nowhere to run.
            CatchMeManager.Instance.NeedToRun = catchMe.KittenPath.Count > 1;
            UserData.instance.Save(false);
        }

        // With no pillow of the path on this map, no kitten is created.
        if (catchMe.KittenPath.Count == 0)
            return;

        GameObject kittenObject = PrefabHelper.InstantiatePrefab(kittenPrefab, mapObject);
        KittenAnimator kitten = kittenObject.GetComponent<KittenAnimator>() ?? kittenObject.AddComponent<KittenAnimator>();
        List<Vector3> points = new List<Vector3>(catchMe.KittenPath.Values);
        // A kitten that has to run starts at the first point of the path; otherwise it is placed
        // at the last one.
        kittenObject.transform.localPosition = CatchMeManager.Instance.NeedToRun ? points[0] : points[points.Count - 1];
        kitten.CreatePath(catchMe.KittenPath);
        kitten.Run();
        // This is cleared after the first showing, so later openings place the kitten at the end
        // of its path instead of running it again.
        CatchMeManager.Instance.NeedToRun = false;
    }

    private Pillow GetUsualPillow(int dotID)
    {
        // A linear scan that returns the first map-type pillow on that dot.
        foreach (Pillow pillow in pillowsByLevel.Values)
        {
            if (pillow.level.isUsualType && pillow.level.dotID == dotID)
                return pillow;
        }
        return null;
    }

    public MovieClip GetMapMovieClip(int order)
    {
        MovieClip clip;
        mapClips.TryGetValue(order, out clip);
        return clip;
    }

    public List<Pillow> GetPillowsByMC(int order)
    {
        List<Pillow> pillows;
        pillowsByOrder.TryGetValue(order, out pillows);
        return pillows;
    }

    public Vector3 GetPillowWorldPosition(int levelId)
    {
        Pillow pillow;
        if (pillowsByLevel.TryGetValue(levelId, out pillow))
            return pillow.transform.position;
        // Vector3.zero for a level without a pillow here, which looks the same as a pillow at the
        // world origin.
        return Vector3.zero;
    }
}
