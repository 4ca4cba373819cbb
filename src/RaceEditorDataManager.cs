/*
 * Keeps a race course as three lists (beacons, marks and legs that refer to each other by id) and
 * moves that model between JSON text, a course config object and the handles and leg lines on
 * screen. Loading through the JsonData setter fills the lists and then ConvertDataToDisplay
 * rebuilds the handles. Validation goes the other way: it walks the numbered leg lines from leg 1,
 * clears the lists and rebuilds them leg by leg while it records errors. The model stores y as
 * basin size minus world z, so every conversion flips that axis. Start must finish loading the
 * race image list before LastValidJsonData is restored, because the setter looks the picture up in
 * that list.
 */
using AlvaRen.Common.Config;
using Services.GameSparks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton for the editor. m_errors holds the result of the last final validation, and any
/// entry in it makes both JsonData and OverrideRaceCourseData return null.
/// </summary>
public class RaceEditorDataManager : Singleton<RaceEditorDataManager>
{
    /// <summary>
    /// Start reads the response as a JSON array of image URLs and keeps, for each one, only the
    /// part after the /inshore/images segment.
    /// </summary>
    public const string RaceImageListUrl = "http://gamesparks.example/services/listS3files.php?files=static.example/inshore/images/race_course/*.png";

    #region Nested types

    /// <summary>
    /// One validation problem. Only the fields that matter for its Type are filled: Legs for the
    /// leg kinds, BasinSize for InvalidBasinSize and WorldPosition for BuoysOutOfBounds.
    /// </summary>
    public class Error
    {
        public Type ErrorType;
        public List<int> Legs = new List<int>();
        /// <summary>
        /// NaN by default, so an error built without a size prints as NaN in its message.
        /// </summary>
        public float BasinSize = float.NaN;
        public Vector3 WorldPosition = Vector3.zero;

        /// <summary>
        /// The hash follows what identifies each error kind: position for out-of-bounds buoys and
        /// the leg numbers for path errors. Equals uses it, so the same error is listed once.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Error;
            // Legs are combined by XOR, so order does not count: errors listing legs 2 and 3
            // compare equal to errors listing 3 and 2.
            return other != null && other.ErrorType == ErrorType && other.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            switch (ErrorType) {
            case Type.InvalidRaceCourseId:
                return Type.InvalidRaceCourseId.GetHashCode();
            case Type.BasinOutlineNotFound:
                return Type.BasinOutlineNotFound.GetHashCode();
            case Type.InvalidBasinSize:
                return Type.InvalidBasinSize.GetHashCode();
            case Type.BuoysOutOfBounds:
                // The position is part of the hash, so buoys out of bounds at different places
                // become separate entries, while the same spot reported twice appears only once.
                return Type.BuoysOutOfBounds.GetHashCode() ^ WorldPosition.GetHashCode();
            case Type.NoFinishLine:
                return Type.NoFinishLine.GetHashCode();
            case Type.NoStartLine:
                return Type.NoStartLine.GetHashCode();
            case Type.NoPathFromLeg:
            case Type.DuplicatedLeg:
            case Type.UnusedLegs:
                // For the leg kinds the hash starts from the type hash and XORs in each leg
                // number. An int hashes to its own value, so NoPathFromLeg with Legs [3] gives
                // typeHash ^ 3.
                int count = Legs.Count;
                int hash = ErrorType.GetHashCode();
                for (int i = 0; i < count; ++i) {
                    hash ^= Legs[i].GetHashCode();
                }
                return hash;
            }
            // Only Type.None reaches this line. Its hash is the object's default one, not one
            // derived from its fields.
            return base.GetHashCode();
        }

        /// <summary>
        /// Kinds with a fixed message return at once. The others set a prefix and a flag in the
        /// switch, and the code after it appends the leg list or the x/z position.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = null;
            bool leg = false, worldPos = false;
            switch (ErrorType) {
            case Type.InvalidRaceCourseId:
                return "> Invalid race course id";
            case Type.BasinOutlineNotFound:
                return "> Basin outline not found";
            case Type.InvalidBasinSize:
                return string.Format("> Invalid basin size ({0}m)", BasinSize);
            case Type.NoFinishLine:
                return "> No proper finish line found";
            case Type.NoStartLine:
                return "> No proper start line found";
            case Type.NoPathFromLeg:
                output = new StringBuilder("> No path found from leg ");
                leg = true;
                worldPos = false;
                break;
            case Type.DuplicatedLeg:
                output = new StringBuilder("> Duplicate found for leg ");
                leg = true;
                worldPos = false;
                break;
            case Type.UnusedLegs:
                output = new StringBuilder("> Unused leg(s) : ");
                leg = true;
                worldPos = false;
                break;
            case Type.BuoysOutOfBounds:
                output = new StringBuilder("> Buoy out of bounds, position : ");
                leg = false;
                worldPos = true;
                break;
            }
            if (output != null) {
                if (leg) {
                    int count = Legs.Count;
                    // Several legs are joined as in "2, 5 & 7", with the last pair linked by " &
                    // ". A leg number of zero or below prints as "?". With no legs, only the
                    // prefix is returned.
                    if (count > 1) {
                        for (int i = 0; i < count; ++i) {
                            string n = Legs[i] > 0 ? Legs[i].ToString() : "?";
                            if (i == count - 1) {
                                output.Append(n);
                            } else if (i == count - 2) {
                                output.AppendFormat("{0} & ", n);
                            } else {
                                output.AppendFormat("{0}, ", n);
                            }
                        }
                    } else if (count == 1) {
                        string n = Legs[0] > 0 ? Legs[0].ToString() : "?";
                        output.Append(n);
                    }
                } else if (worldPos) {
                    // Only x and z are printed, because the model's plane is world x and z; y is
                    // never read for bounds.
                    output.Append("{x : ")
                        .Append(WorldPosition.x.ToString("0.0"))
                        .Append(", z : ")
                        .Append(WorldPosition.z.ToString("0.0"))
                        .Append("}");
                }
                return output.ToString();
            }
            // Reached only for Type.None, since every other kind either returns or sets output.
            return "Unknown error";
        }

        #region Nested types

        /// <summary>
        /// None is the default value when ErrorType is left unset.
        /// </summary>
        public enum Type
        {
            None,
            NoStartLine,
            NoFinishLine,
            NoPathFromLeg,
            DuplicatedLeg,
            UnusedLegs,
            BasinOutlineNotFound,
            InvalidBasinSize,
            BuoysOutOfBounds,
            InvalidRaceCourseId
        }

        #endregion
    }

    /// <summary>
    /// One buoy in model coordinates, where Position.y is basin size minus world z. For a committee
    /// beacon JsonData writes its Outline; for any other beacon it writes its Radius.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [Serializable]
    public class BeaconData
    {
        public int Id;
        public string Type;
        public bool IsComity;
        public Vector2 Position = Vector2.zero;
        public float Radius = 1f;
        /// <summary>
        /// Seven-point default outline. FromJsonDict falls back to the same points when "outline"
        /// is missing or empty.
        /// </summary>
        public Vector2[] Outline = new[]{
            new Vector2(0f, -5.97f),
            new Vector2(1.230f, -4.340f),
            new Vector2(1.850f, -2.320f),
            new Vector2(1.850f, 6.380f),
            new Vector2(-1.850f, 6.380f),
            new Vector2(-1.850f, -2.320f),
            new Vector2(-1.230f, -4.340f)
        };

        /// <summary>
        /// The required keys are id, and position with x and y; if any of them is missing or
        /// unparsable the result is null. radius, type, isComity and outline are optional and fall
        /// back to defaults. Values are parsed from their ToString text, so JSON numbers and
        /// numeric strings both work.
        /// </summary>
        public static BeaconData FromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null) {
                return null;
            }
            object val;
            var data = new BeaconData();
            // TryParse writes straight into the new object. On failure the method returns null, so
            // the half-filled object is dropped.
            if (!jsonDict.TryGetValue(key: "id", value: out val) || val == null || !Int32.TryParse(val.ToString(), out data.Id)) {
                return null;
            }
            if (!jsonDict.TryGetValue(key: "position", value: out val) || val == null ||
                !(val is Dictionary<string, object>)) {
                return null;
            }
            var position = (Dictionary<string, object>)val;
            if (!position.TryGetValue(key: "x", value: out val) || val == null ||
                !Single.TryParse(val.ToString(), out data.Position.x)) {
                return null;
            }
            if (!position.TryGetValue(key: "y", value: out val) || val == null ||
                !Single.TryParse(val.ToString(), out data.Position.y)) {
                return null;
            }
            if (!jsonDict.TryGetValue(key: "radius", value: out val) || val == null ||
                !Single.TryParse(val.ToString(), out data.Radius)) {
                // A failed TryParse has already set Radius to 0, so the default of 1 is put back.
                data.Radius = 1f;
            }
            if (!jsonDict.TryGetValue(key: "type", value: out val) || val == null || (data.Type = val.ToString()).Length == 0) {
                // The assignment inside the condition has already stored the text, so an empty
                // type is turned back into null here.
                data.Type = null;
            }
            if (!jsonDict.TryGetValue(key: "isComity", value: out val) || val == null || !Boolean.TryParse(val.ToString(), out data.IsComity)) {
                // A failed Boolean.TryParse leaves false; the line restates that default.
                data.IsComity = false;
            }
            if (!jsonDict.TryGetValue(key: "outline", value: out val) || val == null || !(val is List<object>)) {
                data.Outline = new[] {
                    new Vector2(0f, -5.97f),
                    new Vector2(1.23f, -4.34f),
                    new Vector2(1.85f, -2.32f),
                    new Vector2(1.85f, 6.38f),
                    new Vector2(-1.85f, 6.38f),
                    new Vector2(-1.85f, -2.32f),
                    new Vector2(-1.23f, -4.34f)
                };
            } else {
                var outline = (List<object>)val;
                int count = outline.Count;
                if (count == 0) {
                    data.Outline = new[] {
                        new Vector2(0f, -5.97f),
                        new Vector2(1.23f, -4.34f),
                        new Vector2(1.85f, -2.32f),
                        new Vector2(1.85f, 6.38f),
                        new Vector2(-1.85f, 6.38f),
                        new Vector2(-1.85f, -2.32f),
                        new Vector2(-1.23f, -4.34f)
                    };
                } else {
                    // Entries that are not objects, or that lack a numeric x or y, are skipped. If
                    // every entry fails, Outline becomes an empty array, not the default shape.
                    var v2 = Vector2.zero;
                    var points = new List<Vector2>();
                    for (int i = 0; i < count; ++i) {
                        if (!(outline[i] is Dictionary<string, object>)) {
                            continue;
                        }
                        position = (Dictionary<string, object>)outline[i];
                        v2 = Vector2.zero;
                        if (!position.TryGetValue(key: "x", value: out val) || val == null ||
                            !Single.TryParse(val.ToString(), out v2.x)) {
                            continue;
                        }
                        if (!position.TryGetValue(key: "y", value: out val) || val == null ||
                            !Single.TryParse(val.ToString(), out v2.y)) {
                            continue;
                        }
                        points.Add(v2);
                    }
                    data.Outline = points.ToArray();
                }
            }
            return data;
        }

        /// <summary>
        /// Built by hand with two decimals. type is written only when it is "start"; any other type
        /// is dropped. Example: Id 3 at (10, 20), not committee, radius 1 gives
        /// {"id":3,"position":{"x":10.00,"y":20.00},"radius":1.00}.
        /// </summary>
        public string JsonData
        {
            get {
                StringBuilder builder = new StringBuilder("{");
                builder.AppendFormat("\"id\":{0}", Id)
                        .Append(",\"position\":{")
                        .AppendFormat("\"x\":{0},\"y\":{1}", Position.x.ToString("0.00"), Position.y.ToString("0.00"))
                        .Append("}");
                if (Type == "start") {
                    builder.Append(",\"type\":\"start\"");
                }
                if (IsComity) {
                    builder.Append(",\"isComity\":true,\"outline\":[");
                    int length = Outline.Length;
                    if (length > 0) {
                        for (int i = 0; i < length; ++i) {
                            builder.Append("{")
                                    .AppendFormat("\"x\":{0},\"y\":{1}", Outline[i].x.ToString("0.00"), Outline[i].y.ToString("0.00"))
                                    .Append("},");
                        }
                        // Removes the comma after the last point. It runs only when there is a
                        // point, so an empty outline is written as [].
                        builder.Remove(builder.Length - 1, 1);
                    }
                    builder.Append("]");
                } else {
                    builder.AppendFormat(",\"radius\":{0}", Radius.ToString("0.00"));
                }
                return builder.Append("}").ToString();
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BeaconData);
        }

        /// <summary>
        /// Id and Outline are ignored. This lets the List.IndexOf calls in the _Set methods find a
        /// beacon already at the same spot with the same kind and radius, even though the new one
        /// carries a fresh Id.
        /// </summary>
        public bool Equals(BeaconData bData)
        {
            if (bData == null) {
                return false;
            }
            return (bData.Type == Type && bData.IsComity == IsComity && bData.Radius == Radius && bData.Position == Position);
        }

        public override int GetHashCode()
        {
            // IsComity is not part of the hash, but beacons that are equal still get the same
            // hash.
            int hash = Position.GetHashCode() ^ Radius.GetHashCode();
            if (Type != null) {
                return hash ^ Type.GetHashCode();
            }
            return hash;
        }
    }

    /// <summary>
    /// A mark points at a beacon by Id and says which side it is left on, "port" or "stbd". Leg
    /// arrays refer to marks by Id.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [Serializable]
    public class MarkData
    {
        public int Id;
        public string Name = String.Empty;
        public int Beacon = 1;
        public string Leave = "port";

        /// <summary>
        /// All four keys are required. Beacon must be 1 or more and leave must be exactly "port" or
        /// "stbd"; any failure gives null.
        /// </summary>
        public static MarkData FromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null) {
                return null;
            }
            object val;
            var data = new MarkData();
            if (!jsonDict.TryGetValue(key: "id", value: out val) || val == null || !Int32.TryParse(val.ToString(), out data.Id)) {
                return null;
            }
            if (!jsonDict.TryGetValue(key: "name", value: out val) || val == null || (data.Name = val.ToString()).Length == 0) {
                return null;
            }
            if (!jsonDict.TryGetValue(key: "beacon", value: out val) || val == null || !Int32.TryParse(val.ToString(), out data.Beacon) || data.Beacon < 1) {
                return null;
            }
            // && binds tighter than ||, so the test reads: missing, or null, or (not "port" and
            // not "stbd").
            if (!jsonDict.TryGetValue(key: "leave", value: out val) || val == null || (data.Leave = val.ToString()) != "port" && data.Leave != "stbd") {
                return null;
            }
            return data;
        }

        public string JsonData
        {
            get {
                // Example: Id 1, Name start1, Beacon 1, port gives {"id":1,"name":
                // "start1","beacon": 1,"leave": "port"}.
                return new StringBuilder("{")
                        .AppendFormat("\"id\":{0},\"name\": \"{1}\",\"beacon\": {2},\"leave\": \"{3}\"", Id, Name, Beacon, Leave)
                        .Append("}")
                        .ToString();
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MarkData);
        }

        public bool Equals(MarkData bData)
        {
            if (bData == null) {
                return false;
            }
            // Id and Name are ignored: two marks match when they use the same beacon and side.
            // This is how _SetRegularLegLineData reuses a mark when the course comes back to the
            // same gate.
            return bData.Leave == Leave && bData.Beacon == Beacon;
        }

        public override int GetHashCode()
        {
            return Leave.GetHashCode() ^ Beacon.GetHashCode();
        }
    }

    /// <summary>
    /// Order is the leg number, starting at 1. Startmark and EndMark hold mark Ids: two for a gate
    /// and one for a single buoy.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [Serializable]
    public class LegData
    {
        public int Order;
        public int[] Startmark;
        public int[] EndMark;

        /// <summary>
        /// order must be 1 or more, and startmark and endmark must be non-empty lists. Entries that
        /// are not positive integers are dropped, and if none are left the result is null.
        /// </summary>
        public static LegData FromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null) {
                return null;
            }
            object val;
            var data = new LegData();
            if (!jsonDict.TryGetValue(key: "order", value: out val) || val == null ||
                !Int32.TryParse(val.ToString(), out data.Order) || data.Order < 1) {
                return null;
            }
            if (!jsonDict.TryGetValue(key: "startmark", value: out val) || val == null || !(val is List<object>)) {
                return null;
            }
            var startmarks = (List<object>)val;
            int n = startmarks.Count;
            if (n == 0) {
                return null;
            }
            int i, m;
            var marks = new List<int>();
            for (i = 0; i < n; ++i) {
                object obj = startmarks[i];
                val = obj;
                if (obj == null || !Int32.TryParse(val.ToString(), out m) || m < 1) {
                    continue;
                }
                marks.Add(m);
            }
            if (marks.Count == 0) {
                return null;
            }
            data.Startmark = marks.ToArray();
            if (!jsonDict.TryGetValue(key: "endmark", value: out val) || val == null ||
                !(val is List<object>)) {
                return null;
            }
            var endmarks = (List<object>)val;
            n = endmarks.Count;
            if (n == 0) {
                return null;
            }
            marks = new List<int>();
            for (i = 0; i < n; ++i) {
                object obj = endmarks[i];
                val = obj;
                if (obj == null || !Int32.TryParse(val.ToString(), out m) || m < 1) {
                    continue;
                }
                marks.Add(m);
            }
            if (marks.Count == 0) {
                return null;
            }
            data.EndMark = marks.ToArray();
            return data;
        }

        public string JsonData
        {
            get {
                var builder = new StringBuilder("{")
                    .AppendFormat("\"order\":{0},\"startmark\":[", Order);
                // A null array is written as []. Example: Order 2, Startmark [3,4], EndMark [5]
                // gives {"order":2,"startmark":[3,4],"endmark":[5]}.
                int length = Startmark != null ? Startmark.Length : 0;
                int i;
                if (length > 0) {
                    for (i = 0; i < length; ++i) {
                        builder.AppendFormat("{0},", Startmark[i]);
                    }
                    builder.Remove(builder.Length - 1, 1);
                }
                builder.Append("],\"endmark\":[");
                length = EndMark != null ? EndMark.Length : 0;
                if (length > 0) {
                    for (i = 0; i < length; ++i) {
                        builder.AppendFormat("{0},", EndMark[i]);
                    }
                    builder.Remove(builder.Length - 1, 1);
                }
                return builder.Append("]}").ToString();
            }
        }
    }

    #endregion

    #region Inspector

    [Header("References")]
    [SerializeField]
    private GameObject m_popupLog;
    [SerializeField]
    private SpriteSwapButton m_btnTest;
    [SerializeField]
    private SpriteSwapButton m_btnWind;
    [SerializeField]
    private SpriteSwapButton m_btnWindEdition;
    [SerializeField]
    private SpriteSwapButton m_btnExport;
    [SerializeField]
    private TextMeshProUGUI m_logLabel;
    [SerializeField]
    private SpriteSwapButton m_btnLoad;
    [SerializeField]
    private RaceEditorPopupLoad m_popupLoad;
    [SerializeField]
    private RaceEditorPopupTest m_popupTest;
    [SerializeField]
    private RaceEditorPopupWind m_popupWind;
    [SerializeField]
    private RaceEditorPopupWindEdition m_popupWindEdition;
    [SerializeField]
    private RaceEditorPopupWindTime m_popupWindTime;
    [SerializeField]
    private GameObject m_blocker;

    [Header("Fields")]
    [SerializeField]
    private TMP_InputField m_inputId;
    [SerializeField]
    private TMP_InputField m_inputDesc;
    [SerializeField]
    private TMP_InputField m_inputBoatLengthToStartLineLengthCoefficient;
    [SerializeField]
    private TMP_InputField m_inputBeaconPositionRandomnessRadiusMeters;
    [SerializeField]
    private TMP_InputField m_inputBuoysRadius;
    /// <summary>
    /// Option indices match m_raceImageUrls indices, because Start fills both in the same loop.
    /// </summary>
    [SerializeField]
    private Dropdown m_dropdownRaceImages;

    #endregion

    #region Variables

    /// <summary>
    /// Read from the input field on every access. Text that cannot be parsed, or a value of zero or
    /// below, gives 1. Every beacon built by validation and every config beacon takes this value.
    /// </summary>
    private float _BuoysRadius
    {
        get {
            float radius;
            if (!float.TryParse(m_inputBuoysRadius.text, out radius) || radius <= 0f) {
                radius = 1f;
            }
            return radius;
        }
    }

    /// <summary>
    /// Static buffer of transparent white pixels, filled in Start. It paints the 32x32 placeholder
    /// used when a race image fails to load.
    /// </summary>
    private static Color[] m_emptyTex32Colors = new Color[32*32];

    [Header("Editor Data")]
    [SerializeField]
    private List<BeaconData> m_beaconData = new List<BeaconData>();
    [SerializeField]
    private List<MarkData> m_markData = new List<MarkData>();
    [SerializeField]
    private List<LegData> m_legData = new List<LegData>();

    /// <summary>
    /// Filled only by final validation and cleared at its start; RemoveAll leaves it as it is.
    /// </summary>
    private List<Error> m_errors = new List<Error>();

    /// <summary>
    /// Paths kept after /inshore/images, in dropdown order. The JsonData setter finds the saved
    /// picture here with IndexOf.
    /// </summary>
    private List<string> m_raceImageUrls = new List<string>();
    private string m_selectedPictureUrl = string.Empty;

    //  Convert this to course config object
    public StateTutoLoading.OverrideRaceCourse OverrideRaceCourseData
    {
        // Returns null while errors exist or while any list is empty. Every beacon gets the
        // current _BuoysRadius, not its stored Radius. Committee beacons also copy their outline
        // points, and Comittee and IsComity get the same flag.
        get {
            if (m_errors.Count > 0) {
                return null;
            }
            int numBeaconData = m_beaconData.Count;
            int numMarkData = m_markData.Count;
            int numLegData = m_legData.Count;
            if (numMarkData == 0 || numBeaconData == 0 || numLegData == 0) {
                return null;
            }

            var cfg = new StateTutoLoading.OverrideRaceCourse();

            for (int i = 0; i < numBeaconData; ++i) {
                if (m_beaconData[i] == null) {
                    continue;
                }
                var md = new AlvaRen.Common.Config.CourseConfig.Beacon();
                md.ID = m_beaconData[i].Id;
                md.Comittee = m_beaconData[i].IsComity;
                md.IsComity = m_beaconData[i].IsComity;
                if (m_beaconData[i].IsComity) {
                    int maximumPoint = m_beaconData[i].Outline.Length;
                    if (maximumPoint > 0) {
                        for (int j = 0; j < maximumPoint; j++) {
                            var outline = new AlvaRen.Common.Config.XmlVector2D();
                            outline.x = m_beaconData[i].Outline[j].x;
                            outline.y = m_beaconData[i].Outline[j].y;
                            md.OutlinePoints.Add(outline);
                        }
                    }
                }
                md.Position = new AlvaRen.Common.Config.XmlVector2D();
                md.Position.x = m_beaconData[i].Position.x;
                md.Position.y = m_beaconData[i].Position.y;
                md.Radius = _BuoysRadius;
                md.Type = m_beaconData[i].Type;
                cfg.Beacons.Add(md);
            }

            for (int i = 0; i < numMarkData; i++) {
                if (m_markData[i] == null) {
                    continue;
                }
                var md = new AlvaRen.Common.Config.CourseConfig.Mark();
                md.ID = m_markData[i].Id;
                md.Name = m_markData[i].Name;
                md.Leave = m_markData[i].Leave;
                md.Beacon = m_markData[i].Beacon;
                cfg.Marks.Add(md);
            }
            for (int i = 0; i < numLegData; i++) {
                if (m_legData[i] == null) {
                    continue;
                }
                var md = new AlvaRen.Common.Config.CourseConfig.Leg();
                // The leg order is written twice: as text in Order and as the number in LapID.
                md.Order = m_legData[i].Order.ToString();
                md.LapID = m_legData[i].Order;
                md.Start = new AlvaRen.Common.Config.CourseConfig.Leg.Marks();
                md.Start.MarksCommaSeparated = string.Empty;
                // numMarkData is reused as the length of this leg's start marks; the mark loop
                // above has already finished with it. Start marks [3,4] become "3,4".
                numMarkData = m_legData[i].Startmark.Length;
                for (int j = 0; j < numMarkData; j++) {
                    if (j == numMarkData - 1) {
                        md.Start.MarksCommaSeparated += m_legData[i].Startmark[j].ToString();
                    } else {
                        md.Start.MarksCommaSeparated += $"{m_legData[i].Startmark[j].ToString()},";
                    }
                }
                md.End = new AlvaRen.Common.Config.CourseConfig.Leg.Marks();
                md.End.MarksCommaSeparated = string.Empty;
                numMarkData = m_legData[i].EndMark.Length;
                for (int j = 0; j < numMarkData; j++) {
                    if (j == numMarkData - 1) {
                        md.End.MarksCommaSeparated += m_legData[i].EndMark[j].ToString();
                    } else {
                        md.End.MarksCommaSeparated += $"{m_legData[i].EndMark[j].ToString()},";
                    }
                }
                cfg.Legs.Add(md);
            }

            // Rounded to whole meters. The value is 1000 when no basin outline exists.
            cfg.Size = (Singleton<RaceEditorBasinOutline>.Instance != null) ? Mathf.RoundToInt(Singleton<RaceEditorBasinOutline>.Instance.SizeMeter) : 1000;

            // float.Parse throws a FormatException when the field text is not a number, so these
            // two fields must hold valid numbers before this getter is read.
            cfg.BeaconPositionRandomnessRadiusMeters = float.Parse(m_inputBeaconPositionRandomnessRadiusMeters.text);
            cfg.BoatLengthToStartLineLengthCoefficient = float.Parse(m_inputBoatLengthToStartLineLengthCoefficient.text);

            return cfg;
        }
    }

    /// <summary>
    /// The getter returns null while validation errors exist or while any list is empty. The
    /// number fields are inserted as typed, and the trailing comma removal expects at
    /// least one non-null entry per list. The setter clears everything first and stops at the first
    /// missing required section, leaving the earlier sections loaded.
    /// </summary>
    public string JsonData
    {
        get {
            if (m_errors.Count > 0) {
                return null;
            }
            int numBeaconData = m_beaconData.Count;
            int numMarkData = m_markData.Count;
            int numLegData = m_legData.Count;
            if (numMarkData == 0 || numBeaconData == 0 || numLegData == 0) {
                return null;
            }

            var builder = new StringBuilder("{");
            builder.AppendFormat("\"_id\":{0}", m_inputId.text);
            // The description goes through MiniJSON, so it comes out quoted and escaped, unlike
            // the number fields.
            builder.AppendFormat(",\"description\":{0}", MiniJSON.Json.Serialize(m_inputDesc.text));

            // The basin is used without a null check, so this getter needs the basin outline
            // singleton to exist.
            var basin = Singleton<RaceEditorBasinOutline>.Instance;

            builder.AppendFormat(",\"size\":{0}", basin.SizeMeter);
            builder.AppendFormat(",\"boatLengthToStartLineLengthCoefficient\":{0}", m_inputBoatLengthToStartLineLengthCoefficient.text);
            builder.AppendFormat(",\"beaconPositionRandomnessRadiusMeters\":{0}", m_inputBeaconPositionRandomnessRadiusMeters.text);
            builder.AppendFormat(",\"picture\":\"{0}\"", m_selectedPictureUrl);

            builder.Append(",\"beacon\":[");
            for (int i = 0; i < numBeaconData; ++i) {
                if (m_beaconData[i] == null) {
                    continue;
                }
                builder.AppendFormat("{0},", m_beaconData[i].JsonData);
            }
            builder.Remove(builder.Length - 1, 1);
            builder.Append("],\"mark\":[");
            for (int i = 0; i < numMarkData; ++i) {
                if (m_markData[i] == null) {
                    continue;
                }
                builder.AppendFormat("{0},", m_markData[i].JsonData);
            }
            builder.Remove(builder.Length - 1, 1);
            builder.Append("],\"leg\":[");
            for (int i = 0; i < numLegData; ++i) {
                if (m_legData[i] == null) {
                    continue;
                }
                builder.AppendFormat("{0},", m_legData[i].JsonData);
            }
            builder.Remove(builder.Length - 1, 1);
            builder.Append("]}");
            return builder.ToString();
        }
        set {
            RemoveAll();
            if (string.IsNullOrEmpty(value)) {
                Debug.LogError("[JsonData setter error] empty string");
                return;
            }
            // MiniJSON gives JSON objects as Dictionary<string, object> and arrays as
            // List<object>, which is what the casts below expect.
            var jsonDict = MiniJSON.Json.Deserialize(value) as Dictionary<string, object>;
            if (jsonDict == null) {
                Debug.LogError("[JsonData setter error] invalid json");
                return;
            }

            object val;
            int id;
            if (!jsonDict.TryGetValue(key: "_id", value: out val) || val == null || !Int32.TryParse(val.ToString(), out id)) {
                Debug.LogError("[JsonData setter error] _id not found");
                return;
            }
            // Written back through int parsing, so text such as "007" becomes "7".
            m_inputId.text = id.ToString();
            if (!jsonDict.TryGetValue(key: "description", value: out val) || val == null) {
                m_inputDesc.text = String.Empty;
            } else {
                m_inputDesc.text = val.ToString();
            }
            float basinSize;
            // basinSize is later reused as scratch space for parsing the two coefficients.
            if (!jsonDict.TryGetValue(key: "size", value: out val) || val == null || !Single.TryParse(val.ToString(), out basinSize)) {
                Debug.LogError("[JsonData setter error] size not found");
                return;
            }
            if (basinSize <= 0f) {
                Debug.LogErrorFormat("[JsonData setter error] invalid basin size ({0})", basinSize);
                return;
            }
            int i, n;
            List<object> jsonList;
            RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
            // The size is applied only when the basin exists; otherwise the parsed value is
            // dropped.
            if (basin != null) {
                basin.SizeMeter = basinSize;
            }
            // Race information editor
            if (!jsonDict.TryGetValue(key: "picture", value: out val) || val == null || (id = m_raceImageUrls.IndexOf(val.ToString())) < 0) {
                // id is reused as the picture index. A missing or unknown picture selects the
                // first option, or an empty URL when the list is empty. For that reason Start
                // loads the list before it restores saved data.
                m_dropdownRaceImages.value = 0;
                m_selectedPictureUrl = (m_raceImageUrls.Count > 0) ? m_raceImageUrls[0] : string.Empty;
            } else {
                m_dropdownRaceImages.value = id;
                m_selectedPictureUrl = m_raceImageUrls[id];
            }
            if (!jsonDict.TryGetValue(key: "boatLengthToStartLineLengthCoefficient", value: out val) || val == null || !Single.TryParse(val.ToString(), out basinSize) || basinSize <= 0f) {
                // A missing value, or one of zero or below, becomes 1.25. Valid values are
                // reformatted to two decimals, so 1.5 becomes "1.50".
                m_inputBoatLengthToStartLineLengthCoefficient.text = "1.25";
            } else {
                m_inputBoatLengthToStartLineLengthCoefficient.text = basinSize.ToString("0.00");
            }
            if (!jsonDict.TryGetValue(key: "beaconPositionRandomnessRadiusMeters", value: out val) || val == null ||
                !Single.TryParse(val.ToString(), out basinSize) || basinSize <= 0f) {
                // The default is written as "4" here but as "4.00" by ResetInputToDefault; both
                // parse to 4.
                m_inputBeaconPositionRandomnessRadiusMeters.text = "4";
            } else {
                m_inputBeaconPositionRandomnessRadiusMeters.text = basinSize.ToString("0.00");
            }
            // Beacon data setter
            if (!jsonDict.TryGetValue(key: "beacon", value: out val) || val == null || (jsonList = val as List<object>) == null || (n = jsonList.Count) == 0) {
                // n is set inside the condition, so the loop below uses the list length.
                Debug.LogError("[JsonData setter error] beacons not found (1)");
                return;
            }
            m_beaconData.Clear();
            for (i = 0; i < n; ++i) {
                // Entries that are not JSON objects become null through the cast. FromJsonDict
                // then returns null and the entry is skipped.
                BeaconData beaconData = BeaconData.FromJsonDict(jsonList[i] as Dictionary<string, object>);
                if (beaconData == null) {
                    continue;
                }
                m_beaconData.Add(beaconData);
            }
            if (m_beaconData.Count == 0) {
                Debug.LogError("[JsonData setter error] beacons not found (2)");
                return;
            }
            // Mark data setter
            if (!jsonDict.TryGetValue(key: "mark", value: out val) || val == null || (jsonList = val as List<object>) == null || (n = jsonList.Count) == 0) {
                Debug.LogError("[JsonData setter error] marks not found (1)");
                return;
            }
            m_markData.Clear();
            for (i = 0; i < n; ++i) {
                MarkData markData = MarkData.FromJsonDict(jsonList[i] as Dictionary<string, object>);
                if (markData == null) {
                    continue;
                }
                m_markData.Add(markData);
            }
            if (m_markData.Count == 0) {
                Debug.LogError("[JsonData setter error] marks not found (2)");
                return;
            }
            // A count mismatch is only logged, and loading goes on with the marks that parsed.
            // Beacons and legs are not checked this way.
            if (m_markData.Count != n) {
                Debug.LogErrorFormat("[JsonData setter error] {0} marks expected, {1} deserialized", n, m_markData.Count);
            }
            // Leg data setter
            if (!jsonDict.TryGetValue(key: "leg", value: out val) || val == null || (jsonList = val as List<object>) == null || (n = jsonList.Count) == 0) {
                Debug.LogError("[JsonData setter error] legs not found (1)");
                return;
            }
            m_legData.Clear();
            for (i = 0; i < n; ++i) {
                LegData legData = LegData.FromJsonDict(jsonList[i] as Dictionary<string, object>);
                if (legData == null) {
                    continue;
                }
                m_legData.Add(legData);
            }
            if (m_legData.Count == 0) {
                Debug.LogError("[JsonData setter error] legs not found (2)");
                return;
            }
            // Avoid corrupted data
            m_legData.Sort(delegate (LegData ld1, LegData ld2) {
                // Sorts by Order, ascending. Plain subtraction works because FromJsonDict only
                // accepts orders of 1 or more. Gaps and repeated orders stay as they are.
                return ld1.Order - ld2.Order;
            });
            Debug.Log($"[JsonData setter] Deserialization success");
            // Handles are rebuilt from the lists that were just loaded; the bool result is not
            // checked.
            ConvertDataToDisplay();
            // Refresh course length
            if (Singleton<RaceEditorCourseLengthDisplay>.Instance != null) {
                // Unity's Invoke calls Refresh by name after 0.25 s, so renaming that method
                // breaks the call without a compile error.
                Singleton<RaceEditorCourseLengthDisplay>.Instance.Invoke("Refresh", 0.25f);
            }
        }
    }

    public string RaceIdStr
    {
        // Raw field text, with no parsing or check.
        get { return m_inputId.text; }
    }

    /// <summary>
    /// Static, so it outlives any one manager instance. Every Validate call writes it, RemoveAll
    /// clears it, and Start restores it through the JsonData setter.
    /// </summary>
    public static string LastValidJsonData = null;

    #endregion

    #region Content management

    /// <summary>
    /// Coroutine. The blocker stays on until the image list and saved data are loaded. The load,
    /// test and wind buttons start disabled, and the server callbacks turn them on when their
    /// responses arrive.
    /// </summary>
    private IEnumerator Start()
    {
        m_blocker.SetActive(true);

        m_btnLoad.IsEnabled = false;
        m_btnTest.IsEnabled = false;
        m_btnWind.IsEnabled = false;
        m_btnWindEdition.IsEnabled = false;
        m_btnLoad.Button.onClick.AddListener(m_popupLoad.Show);
        m_btnTest.Button.onClick.AddListener(m_popupTest.Show);
        m_btnWind.Button.onClick.AddListener(m_popupWind.Show);
        m_btnWindEdition.Button.onClick.AddListener(m_popupWindEdition.Show);
        // The wind edition button opens two popups.
        m_btnWindEdition.Button.onClick.AddListener(m_popupWindTime.Show);

        GameSparksManager gameSparks;
        gameSparks = Singleton<GameSparksManager>.Instance;
        if (gameSparks != null) {
            // The three requests run asynchronously; their callbacks may fire before or after the
            // image download below.
            gameSparks.GetRaceCourses(_OnDBRaceCourses);
            gameSparks.GetBoatConfigs(_OnDBBoatConfigs);
            gameSparks.GetWindConfigs(_OnDBWindConfigs);
        }

        // Create list of dropdown options and sprites for it
        // this is a string list at start
        m_dropdownRaceImages.onValueChanged.RemoveAllListeners();
        m_dropdownRaceImages.ClearOptions();

        m_raceImageUrls.Clear();
        // yield waits for the download. An empty or unparsable response leaves no URLs, so the
        // dropdown ends up with no options.
        WWW http = new WWW(RaceImageListUrl);
        yield return http;
        string raceImgUrlList = http.text;
        var jsFullUrls = !string.IsNullOrEmpty(raceImgUrlList) ? MiniJSON.Json.Deserialize(raceImgUrlList) as List<object> : null;
        int numAssetUrls = jsFullUrls != null ? jsFullUrls.Count : 0;
        int numColors = m_emptyTex32Colors.Length;
        var emptyColor = new Color(1, 1, 1, 0);
        for (int i = 0; i < numColors; ++i) {
            m_emptyTex32Colors[i] = emptyColor;
        }
        {
            Sprite sprite = null;
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            // Parse list of URL asset to show in the dropdown
            for (int i = 0; i < numAssetUrls; ++i) {
                string assetUrl = jsFullUrls[i].ToString();
                // URLs containing "-blanc-radar" are left out of both the dropdown and
                // m_raceImageUrls, which keeps the two lists aligned.
                if (assetUrl.Contains("-blanc-radar")) {
                    continue;
                }
                // We only keep the path after /inshore/images
                string keptAssetUrl = assetUrl.Substring(assetUrl.IndexOf("/inshore/images") + ("/inshore/images").Length);
                m_raceImageUrls.Add(keptAssetUrl);
                // The coroutine waits for each image in turn. The callback stores its sprite in
                // the captured variable read by the next line, and a null texture is replaced by
                // the transparent 32x32 placeholder.
                yield return ImageUtils.LoadImage(assetUrl, (tex) => {
                    if (tex == null) {
                        tex = new Texture2D(32, 32);
                        tex.SetPixels(m_emptyTex32Colors);
                    }
                    sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 1);
                }, true, true);
                options.Add(new Dropdown.OptionData(keptAssetUrl, sprite));
            }
            m_dropdownRaceImages.AddOptions(options);
            m_dropdownRaceImages.onValueChanged.AddListener(_OnRaceImageUrlChange);
            // Called once by hand so m_selectedPictureUrl matches the first selection. With no
            // options the index is out of range and the URL becomes empty.
            _OnRaceImageUrlChange(m_dropdownRaceImages.value);
        }

        if (!string.IsNullOrEmpty(LastValidJsonData)) {
            // Runs after the URL list is built, so the saved picture can be matched to its
            // dropdown index.
            JsonData = LastValidJsonData;
        }
        m_blocker.SetActive(false);
    }

    /// <summary>
    /// Destroys all handles, empties the three lists, resets the inputs and clears both
    /// LastValidJsonData and the course length display. m_errors is left as it is.
    /// </summary>
    public void RemoveAll()
    {
        RuntimeHandle.RemoveAll();
        m_beaconData.Clear();
        m_markData.Clear();
        m_legData.Clear();
        ResetInputToDefault();
        // invalidate last valid json data
        LastValidJsonData = null;
        if (Singleton<RaceEditorCourseLengthDisplay>.Instance != null) {
            Singleton<RaceEditorCourseLengthDisplay>.Instance.Clear();
        }
    }

    public void ResetInputToDefault()
    {
        m_inputId.text = "0";
        m_inputBoatLengthToStartLineLengthCoefficient.text = (1.25f).ToString("0.00");
        m_inputBeaconPositionRandomnessRadiusMeters.text = (4f).ToString("0.00");
        m_inputDesc.text = "Short Up/Down Single lap";
        // Only the stored URL is reset; the dropdown's shown value is not changed here.
        m_selectedPictureUrl = (m_raceImageUrls.Count > 0) ? m_raceImageUrls[0] : string.Empty;
    }

    /// <summary>
    /// Rebuilds handles from the lists. It returns false when the basin, the creator or the start
    /// pair is missing, and by then the old handles are already gone. World z is basin size minus
    /// model y.
    /// </summary>
    public bool ConvertDataToDisplay()
    {
        RuntimeHandle.RemoveAll();
        RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
        if (basin == null) {
            return false;
        }
        RaceEditor.AddButtons creator = Singleton<RaceEditor.AddButtons>.Instance;
        if (creator == null) {
            return false;
        }
        BeaconData startPortData = null, startStbdData = null;
        {
            BeaconData beacon;
            int numBeaconData = m_beaconData.Count;
            // A "start" beacon that is not committee becomes the left corner, and a committee one
            // the right. The loop stops once both are set, so with beacons [A start, B start, C
            // start committee] the pair is B and C. Finish beacons are also typed "start", so they
            // must come after the start pair.
            for (int i = 0; i < numBeaconData; ++i) {
                if ((beacon = m_beaconData[i]) == null) {
                    continue;
                }
                if (beacon.Type == "start") {
                    if (beacon.IsComity) {
                        startStbdData = beacon;
                        if (startPortData != null) {
                            break;
                        }
                    } else {
                        startPortData = beacon;
                        if (startStbdData != null) {
                            break;
                        }
                    }
                }
            }
        }
        if (startPortData == null || startStbdData == null) {
            return false;
        }
        // The start line is the first handle in the chain each leg connects from.
        var lastRuntimeHandleWRot = creator.AddStartLine();
        lastRuntimeHandleWRot.WorldPositionLeft = new Vector3(startPortData.Position.x, 0f, basin.SizeMeter - startPortData.Position.y);
        lastRuntimeHandleWRot.WorldPositionRight = new Vector3(startStbdData.Position.x, 0f, basin.SizeMeter - startStbdData.Position.y);
        RuntimeHandle lastRuntimeHandle = lastRuntimeHandleWRot;

        {
            RuntimeHandle beacon;
            RuntimeHandleWithRotation gate;

            LegData legData;
            int numLegData = m_legData.Count;
            int endMark0, endMark1;
            MarkData endMarkData0, endMarkData1;
            InOutPoint lastAvailableOut, nextLastAvailableOut;
            for (int i = 0; i < numLegData; ++i) {
                if ((legData = m_legData[i]) == null) {
                    continue;
                }
                // The two start variables are reused here for the beacons of the leg's end marks.
                endMark0 = legData.EndMark[0];
                // 0 stands for "no second mark". The parser only keeps mark ids of 1 or more, so
                // the lookup gives null and the leg is drawn as a single buoy.
                endMark1 = (legData.EndMark.Length > 1) ? legData.EndMark[1] : 0;
                endMarkData0 = _GetMarkDataById(endMark0);
                startPortData = endMarkData0 != null ? _GetBeaconDataById(endMarkData0.Beacon) : null;
                if (startPortData == null) {
                    continue;
                }
                endMarkData1 = _GetMarkDataById(endMark1);
                startStbdData = endMarkData1 != null ? _GetBeaconDataById(endMarkData1.Beacon) : null;
                if (startStbdData == null) {
                    // GetAtPosition takes world x and z. An existing single buoy at that spot is
                    // reused. If the spot is empty or holds a gate, a new buoy is created.
                    beacon = RuntimeHandle.GetAtPosition(new Vector2(startPortData.Position.x, basin.SizeMeter - startPortData.Position.y));
                    if (beacon == null || beacon is RuntimeHandleWithRotation) {
                        beacon = creator.AddSingleBuoy();
                        beacon.WorldPosition = new Vector3(startPortData.Position.x, 0f, basin.SizeMeter - startPortData.Position.y);
                    }
                    lastAvailableOut = lastRuntimeHandle.AvailableOutPoint;
                    // The new handle supplies a point for the previous handle's free out point. It
                    // is linked only if it has no connection yet, and either way it records this
                    // leg's number.
                    nextLastAvailableOut = beacon.GetPointForConnection(lastAvailableOut);
                    if (nextLastAvailableOut.ConnectedPoint != null) {
                        lastAvailableOut = lastAvailableOut.ConnectedPoint;
                    } else {
                        nextLastAvailableOut.Connect(lastAvailableOut);
                    }
                    nextLastAvailableOut.AddLegNumber(legData.Order);
                    lastRuntimeHandle = beacon;
                } else {
                    // A gate whose two marks are left on the same side is skipped and gets no
                    // handle.
                    if (endMarkData0.Leave == endMarkData1.Leave) {
                        continue;
                    }
                    // When the first mark is left to starboard, the beacons are swapped so the
                    // left corner gets the beacon of the mark left to port. Gates whose beacons
                    // are typed "start" are never swapped.
                    if (endMarkData0.Leave == "stbd" && startPortData.Type != "start" && startStbdData.Type != "start") {
                        startPortData = _GetBeaconDataById(endMarkData1.Beacon);
                        startStbdData = _GetBeaconDataById(endMarkData0.Beacon);
                    }
                    // An existing gate with both corners at these spots is reused; otherwise a new
                    // gate is created.
                    gate = RuntimeHandleWithRotation.GetAtPosition(new Vector2(startPortData.Position.x, basin.SizeMeter - startPortData.Position.y),
                        new Vector2(startStbdData.Position.x, basin.SizeMeter - startStbdData.Position.y));
                    if (gate == null) {
                        gate = creator.AddGate(); 
                        gate.WorldPositionLeft = new Vector3(startPortData.Position.x, 0f, basin.SizeMeter - startPortData.Position.y);
                        gate.WorldPositionRight = new Vector3(startStbdData.Position.x, 0f, basin.SizeMeter - startStbdData.Position.y);
                    }
                    lastAvailableOut = lastRuntimeHandle.AvailableOutPoint;
                    nextLastAvailableOut = gate.GetPointForConnection(lastAvailableOut);
                    if (nextLastAvailableOut.ConnectedPoint != null) {
                        lastAvailableOut = lastAvailableOut.ConnectedPoint;
                    } else {
                        nextLastAvailableOut.Connect(lastAvailableOut);
                    }
                    nextLastAvailableOut.AddLegNumber(legData.Order);
                    lastRuntimeHandle = gate;
                }
            }
        }
        // Returns true even when some legs were skipped above.
        return true;
    }

    #endregion

    #region Check and error

    public void Validate()
    {
        // Button entry point; it always runs the final validation.
        Validate(true);
    }

    /// <summary>
    /// With isFinal false, this returns NaN at the first problem and records nothing, so it can
    /// serve as a quick course-length probe; the last final validation's errors are kept. With
    /// isFinal true, it collects every error, shows them in the log popup and toggles the test
    /// and export buttons. It returns the course length, or NaN when any error was recorded.
    /// LastValidJsonData is overwritten even when errors exist, in which case it becomes null
    /// through JsonData.
    /// </summary>
    public float Validate(bool isFinal)
    {
        // Collects the sum of leg line distances during the path walk, and becomes NaN when the
        // walk breaks.
        float shortestDistance = 0f;

        Error error;
        if (isFinal) {
            m_errors.Clear();
            int raceId;
            // The id must parse as an integer greater than zero.
            if (!Int32.TryParse(m_inputId.text, out raceId) || raceId <= 0) {
                error = new Error { ErrorType = Error.Type.InvalidRaceCourseId };
                if (!m_errors.Contains(error)) {
                    m_errors.Add(error);
                }
            }
            // A few checks
            float bsize;
            RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
            if (basin == null) {
                error = new Error { ErrorType = Error.Type.BasinOutlineNotFound };
                if (!m_errors.Contains(error)) {
                    m_errors.Add(error);
                }
            } else {
                bsize = basin.SizeMeter;
                if (float.IsNaN(bsize) || bsize <= 0f) {
                    error = new Error { ErrorType = Error.Type.InvalidBasinSize, BasinSize = bsize };
                    if (!m_errors.Contains(error)) {
                        m_errors.Add(error);
                    }
                } else {
                    // Every handle in the scene is checked; a gate checks both corners.
                    RuntimeHandle[] handles = FindObjectsOfType<RuntimeHandle>();
                    int count = handles != null ? handles.Length : 0;
                    RuntimeHandle handle;
                    RuntimeHandleWithRotation handleWithRotation;
                    for (int i = 0; i < count; ++i) {
                        if ((handle = handles[i]) == null) {
                            continue;
                        }
                        if ((handleWithRotation = handle as RuntimeHandleWithRotation) != null) {
                            _ValidateBuoyWorldPosition(handleWithRotation.WorldPositionLeft, bsize);
                            _ValidateBuoyWorldPosition(handleWithRotation.WorldPositionRight, bsize);
                        } else {
                            _ValidateBuoyWorldPosition(handle.WorldPosition, bsize);
                        }
                    }
                }
            }
        }
        // Leg lines are collected in both modes, because the start, finish, duplicate and path
        // checks also drive the non-final return value.
        RaceEditorLegLine[] allLegLines = FindObjectsOfType<RaceEditorLegLine>();
        int numLegLines = allLegLines != null ? allLegLines.Length : 0;
        RaceEditorLegLine legLine;
        int legsCount;
        // Checking for both start and finish legs
        bool hasStartLeg = false, hasFinishLeg = false;
        // Our resulting legs list
        var allLegNumbers = new List<int>();
        for (int i = 0; i < numLegLines; ++i) {
            legLine = allLegLines[i];
            if (legLine.IsStartLeg) {
                // There is a start only if some start leg line carries leg number 1.
                hasStartLeg |= legLine.Numbers.Contains(1);
            }
            if (legLine.IsFinishLeg) {
                hasFinishLeg = true;
            }
            // Lines with no number add a single 0, so several such lines do not count as a
            // duplicate. If the path walk succeeds, the 0 remains and is reported as unused leg
            // "?".
            if (legLine.Numbers.Count == 0) {
                if (!allLegNumbers.Contains(0)) {
                    allLegNumbers.Add(0);
                }
            } else {
                allLegNumbers.AddRange(legLine.Numbers);
            }
        }
        // This is an else-if chain: with no start, the finish, duplicate and path checks are
        // skipped, and with no finish, the duplicate and path checks are skipped.
        if (!hasStartLeg) {
            if (isFinal) {
                error = new Error { ErrorType = Error.Type.NoStartLine };
                if (!m_errors.Contains(error)) {
                    m_errors.Add(error);
                }
            } else {
                return float.NaN;
            }
        } else if (!hasFinishLeg) {
            if (isFinal) {
                error = new Error { ErrorType = Error.Type.NoFinishLine };
                if (!m_errors.Contains(error)) {
                    m_errors.Add(error);
                }
            } else {
                return float.NaN;
            }
        } else {
            // Sorting puts repeats next to each other, so [1,2,2,3] is caught at i = 2. A number
            // seen three times matches twice, and Contains keeps it to one error.
            allLegNumbers.Sort();
            legsCount = allLegNumbers.Count;
            bool _break = false;
            for (int i = 1; i < legsCount; ++i) {
                if (allLegNumbers[i] == allLegNumbers[i - 1]) {
                    if (isFinal) {
                        error = new Error { ErrorType = Error.Type.DuplicatedLeg };
                        error.Legs.Add(allLegNumbers[i]);
                        if (!m_errors.Contains(error)) {
                            m_errors.Add(error);
                        }
                        _break = true;
                    } else {
                        return float.NaN;
                    }
                }
            }
            // After any duplicate the path is not walked and the lists are not rebuilt. _CheckPath
            // removes each leg number it visits from allLegNumbers. If it reaches a finish and
            // numbers remain (for example a stray 5 after legs 1 to 3), they are reported as
            // unused. A failed walk reports no unused legs.
            if (!_break && _CheckPath(ref shortestDistance, 1, allLegLines, allLegNumbers, isFinal) && allLegNumbers.Count > 0) {
                if (isFinal) {
                    error = new Error { ErrorType = Error.Type.UnusedLegs };
                    error.Legs.AddRange(allLegNumbers);
                    m_errors.Add(error);
                } else {
                    return float.NaN;
                }
            }
        }

        // The path walk failed in a non-final run.
        if (!isFinal && float.IsNaN(shortestDistance)) {
            return float.NaN;
        }
        int errorCount = m_errors.Count;
        if (isFinal) {
            if (errorCount > 0) {
                // The color tags are rich text for the log label. Messages are joined by newlines
                // and the closing tag follows the last one.
                StringBuilder totalEr = new StringBuilder("<color=#e50000>");
                string curEr;
                for (int i = 0; i < errorCount; ++i) {
                    curEr = m_errors[i].ToString();
                    Debug.LogErrorFormat("<color=#e50000>{0}</color>", curEr);
                    totalEr.Append(curEr);
                    if (i < errorCount - 1) {
                        totalEr.Append("\n");
                    } else {
                        totalEr.Append("</color>");
                    }
                }
                if (m_btnTest != null) {
                    m_btnTest.IsEnabled = false;
                }
                m_btnExport.IsEnabled = false;
                m_logLabel.text = totalEr.ToString();
                m_popupLog.SetActive(true);
            } else {
                if (m_btnTest != null) {
                    // Testing also needs a TutorialManager instance, the same rule
                    // _OnDBBoatConfigs applies.
                    m_btnTest.IsEnabled = TutorialManager.Instance != null;
                }
                m_btnExport.IsEnabled = true;
                string curOk = "<color=#01a815>> Race course OK</color>";
                Debug.Log(curOk);
                m_logLabel.text = curOk;
                m_popupLog.SetActive(true);
            }
        }
        // Non-final calls also write this, using the lists rebuilt by their own path walk.
        LastValidJsonData = JsonData;
        // A final run with errors gives NaN; otherwise the value is the summed path distance.
        return ((isFinal && errorCount > 0) ? float.NaN : shortestDistance);
    }

    private void _ValidateBuoyWorldPosition(Vector3 worldPosition, float basinSize)
    {
        // Corners must be strictly inside the basin. With size 1000, an x or z of exactly 0 or
        // 1000 already counts as out.
        if (worldPosition.x >= basinSize || worldPosition.x <= 0f || worldPosition.z >= basinSize || worldPosition.z <= 0f) {
            Error error;
            error = new Error { ErrorType = Error.Type.BuoysOutOfBounds, WorldPosition = worldPosition };
            if (!m_errors.Contains(error)) {
                m_errors.Add(error);
            }
        }
    }

    /// <summary>
    /// Returns the first other line, in array order, that starts on the same root handle where this
    /// line ends and carries legNumber + 1. Lines with no start point are skipped.
    /// </summary>
    private RaceEditorLegLine _GetNextLegLine(int legNumber, RaceEditorLegLine legLine, RaceEditorLegLine[] legLines)
    {
        RaceEditorLegLine otherLegLine;
        int numLegLines = legLines != null ? legLines.Length : 0;
        for (int i = 0; i < numLegLines; ++i) {
            otherLegLine = legLines[i];
            if (legLine == otherLegLine || otherLegLine.PointStart == null) {
                continue;
            }
            if (legLine.PointEnd.RootRectTransform == otherLegLine.PointStart.RootRectTransform
                && otherLegLine.Numbers.Contains(legNumber + 1)) {
                return otherLegLine;
            }
        }
        return null;
    }

    /// <summary>
    /// Recursive, with one call per leg. Each call removes its leg number from remainingLegNumbers
    /// and appends that leg's model data before moving on. Legs 1 to 3 with 3 as the finish add d1,
    /// then d2 + d3, so dist is d1 + d2 + d3.
    /// </summary>
    private bool _CheckPath(ref float dist, int startLeg, RaceEditorLegLine[] legLines, List<int> remainingLegNumbers, bool isFinal, RaceEditorLegLine currentLegLine = null)
    {
        if (currentLegLine == null) {
            // Only the first call looks the line up by number; recursive calls pass the line that
            // _GetNextLegLine found.
            currentLegLine = _FindLine(startLeg, legLines);
        }
        Error error;
        int removeLegNumberAt = remainingLegNumbers.IndexOf(startLeg);
        if (removeLegNumberAt > -1) {
            remainingLegNumbers.RemoveAt(removeLegNumberAt);
        }
        // No more line
        if (currentLegLine == null) {
            if (isFinal) {
                error = new Error { ErrorType = Error.Type.NoPathFromLeg };
                error.Legs.Add(startLeg);
                if (!m_errors.Contains(error)) {
                    m_errors.Add(error);
                }
            }
            // Setting NaN stops later additions and tells Validate the path failed.
            dist = Single.NaN;
            return false;
        }
        // Find the next one
        var nextLegLine = _GetNextLegLine(startLeg, currentLegLine, legLines);
        if (nextLegLine == null) {
            if (isFinal) {
                error = new Error { ErrorType = Error.Type.NoPathFromLeg };
                error.Legs.Add(startLeg);
                if (!m_errors.Contains(error)) {
                    m_errors.Add(error);
                }
            }
            dist = Single.NaN;
            return false;
        }
        // The start leg clears the lists and sets up ids 1 to 4. Each later leg appends one leg,
        // and that leg's start marks copy the previous leg's end marks.
        if (currentLegLine.IsStartLeg) {
            _SetStartLegLineData(currentLegLine, nextLegLine);
        } else {
            _SetRegularLegLineData(currentLegLine, nextLegLine);
        }
        // New condition : finish line is always a gate
        if (nextLegLine.IsFinishLeg) {
            // The finish handle must be a gate; otherwise the finish counts as missing.
            if (!_SetFinishLegLineData(nextLegLine)) {
                if (isFinal) {
                    error = new Error { ErrorType = Error.Type.NoFinishLine };
                    if (!m_errors.Contains(error)) {
                        m_errors.Add(error);
                    }
                }
                dist = Single.NaN;
                return false;
            }
            // The finish line carries startLeg + 1 and there is no further recursive call, so its
            // number is removed here.
            removeLegNumberAt = remainingLegNumbers.IndexOf(startLeg + 1);
            if (removeLegNumberAt > -1) {
                remainingLegNumbers.RemoveAt(removeLegNumberAt);
            }
            // This is the last leg, after the current one
            if (!Single.IsNaN(dist)) {
                dist += currentLegLine.Distance + nextLegLine.Distance;
            }
            return true;
        }
        if (!Single.IsNaN(dist)) {
            dist += currentLegLine.Distance;
        }
        return _CheckPath(ref dist, startLeg + 1, legLines, remainingLegNumbers, isFinal, nextLegLine);
    }

    /// <summary>
    /// Adds the finish gate's two corners as "start" beacons, reusing equal ones, then adds two
    /// marks and the final leg. It returns false when there is no basin or the finish handle is not
    /// a gate.
    /// </summary>
    private bool _SetFinishLegLineData(RaceEditorLegLine finishLegLine)
    {
        BeaconData stbdBeacon;
        MarkData stbdBeaconMark;

        RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
        if (basin == null) {
            return false;
        }
        var runtimeHandleWithRotation = finishLegLine.PointEnd.RootHandle as RuntimeHandleWithRotation;
        if (runtimeHandleWithRotation == null) {
            return false;
        }
        int index;
        float radius = _BuoysRadius;
        // Starboard comity beacon
        stbdBeacon = new BeaconData();
        // The Id is assigned before the lookup. If an equal beacon exists, that beacon and its own
        // Id are used, and the new Id is never stored.
        stbdBeacon.Id = m_beaconData.Count + 1;
        stbdBeacon.IsComity = false;
        stbdBeacon.Type = "start";
        stbdBeacon.Radius = radius;
        stbdBeacon.Position.x = runtimeHandleWithRotation.WorldPositionLeft.x;
        stbdBeacon.Position.y = basin.SizeMeter - runtimeHandleWithRotation.WorldPositionLeft.z;
        if ((index = m_beaconData.IndexOf(stbdBeacon)) < 0) {
            m_beaconData.Add(stbdBeacon);
        } else {
            stbdBeacon = m_beaconData[index];
        }
        // Port comity beacon
        BeaconData portBeacon = new BeaconData();
        portBeacon.Id = m_beaconData.Count + 1;
        portBeacon.IsComity = true;
        portBeacon.Type = "start";
        portBeacon.Radius = _BuoysRadius;
        portBeacon.Position.x = runtimeHandleWithRotation.WorldPositionRight.x;
        portBeacon.Position.y = basin.SizeMeter - runtimeHandleWithRotation.WorldPositionRight.z;
        if ((index = m_beaconData.IndexOf(portBeacon)) < 0) {
            m_beaconData.Add(portBeacon);
        } else {
            portBeacon = m_beaconData[index];
        }
        // Mark data of starboard beacon
        bool bPortToStbd = stbdBeacon.Id == 1 && portBeacon.Id == 2;
        stbdBeaconMark = new MarkData();
        stbdBeaconMark.Id = m_markData.Count + 1;
        stbdBeaconMark.Beacon = stbdBeacon.Id;
        stbdBeaconMark.Leave = bPortToStbd ? "stbd" : "port";
        stbdBeaconMark.Name = "end1";
        // Unlike beacons, finish marks are always added, with no equality lookup.
        m_markData.Add(stbdBeaconMark);
        // Mark data of port beacon
        MarkData portBeaconMark = new MarkData();
        portBeaconMark.Id = m_markData.Count + 1;
        portBeaconMark.Beacon = portBeacon.Id;
        portBeaconMark.Leave = bPortToStbd ? "port" : "stbd";
        portBeaconMark.Name = "end2";
        m_markData.Add(portBeaconMark);

        // Leg data
        {
            LegData newLegData = new LegData();
            // Needs at least one leg already; the start leg provides it. Clone keeps each leg's
            // mark array separate.
            newLegData.Startmark = (int[])m_legData[m_legData.Count - 1].EndMark.Clone();
            newLegData.EndMark = new[] { stbdBeaconMark.Id, portBeaconMark.Id };
            newLegData.Order = m_legData.Count + 1;
            m_legData.Add(newLegData);
        }
        return true;
    }

    /// <summary>
    /// If the line ends on a gate, two corner beacons are added with marks left to port and to
    /// starboard. A single buoy gets one beacon and one mark, whose side comes from the turn
    /// between this line and the next.
    /// </summary>
    private void _SetRegularLegLineData(RaceEditorLegLine currentLegLine, RaceEditorLegLine nextLegLine)
    {
        BeaconData bData;
        MarkData mData;

        RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
        if (basin == null) {
            return;
        }
        // Get connected handle
        InOutPoint outPoint = currentLegLine.PointEnd;
        var handle = outPoint.RootHandle;
        var handleWithRotation = handle as RuntimeHandleWithRotation;
        if (handleWithRotation != null) {
            int index;
            float radius = _BuoysRadius;
            // Create beacon data for both corner of the handle
            // Starboard comity beacon
            bData = new BeaconData();
            bData.Id = m_beaconData.Count + 1;
            bData.IsComity = false;
            // Type null keeps these beacons from matching "start" beacons at the same spot,
            // because Equals compares Type.
            bData.Type = null;
            bData.Radius = radius;
            bData.Position.x = handleWithRotation.WorldPositionLeft.x;
            bData.Position.y = basin.SizeMeter - handleWithRotation.WorldPositionLeft.z;
            if ((index = m_beaconData.IndexOf(bData)) < 0) {
                m_beaconData.Add(bData);
            } else {
                bData = m_beaconData[index];
            }
            // Port comity beacon
            BeaconData bData2 = new BeaconData();
            bData2.Id = m_beaconData.Count + 1;
            bData2.IsComity = false;
            bData2.Type = null;
            bData2.Radius = radius;
            bData2.Position.x = handleWithRotation.WorldPositionRight.x;
            bData2.Position.y = basin.SizeMeter - handleWithRotation.WorldPositionRight.z;
            if ((index = m_beaconData.IndexOf(bData2)) < 0) {
                m_beaconData.Add(bData2);
            } else {
                bData2 = m_beaconData[index];
            }
            // Mark data of starboard beacon
            mData = new MarkData();
            mData.Id = m_markData.Count + 1;
            mData.Beacon = bData.Id;
            mData.Leave = "port";
            // The name uses the count before adding: with 4 marks this gives "inter3". A reused
            // mark keeps its old name.
            mData.Name = String.Format("inter{0}", m_markData.Count - 1);
            // A mark with the same beacon and side is reused with its old Id, so the new leg
            // refers to it.
            if ((index = m_markData.IndexOf(mData)) < 0) {
                m_markData.Add(mData);
            } else {
                mData = m_markData[index];
            }
            // Mark data of port beacon
            MarkData mData2 = new MarkData();
            mData2.Id = m_markData.Count + 1;
            mData2.Beacon = bData2.Id;
            mData2.Leave = "stbd";
            mData2.Name = String.Format("inter{0}", m_markData.Count - 1);
            if ((index = m_markData.IndexOf(mData2)) < 0) {
                m_markData.Add(mData2);
            } else {
                mData2 = m_markData[index];
            }

            // Leg data
            {
                LegData newLegData = new LegData();
                newLegData.Startmark = (int[])m_legData[m_legData.Count - 1].EndMark.Clone();
                newLegData.EndMark = new[] { mData.Id, mData2.Id };
                newLegData.Order = m_legData.Count + 1;
                m_legData.Add(newLegData);
            }
            return;
        }
        {
            int index;
            float radius = _BuoysRadius;
            bData = new BeaconData();
            bData.Id = m_beaconData.Count + 1;
            bData.IsComity = false;
            bData.Type = null;
            bData.Radius = radius;
            bData.Position.x = handle.WorldPosition.x;
            bData.Position.y = basin.SizeMeter - handle.WorldPosition.z;
            if ((index = m_beaconData.IndexOf(bData)) < 0) {
                m_beaconData.Add(bData);
            } else {
                bData = m_beaconData[index];
            }
            mData = new MarkData();
            mData.Id = m_markData.Count + 1;
            mData.Beacon = bData.Id;
            mData.Name = $"inter{m_markData.Count - 1}";
            // Port or starboard hand depending beacons side
            float startLegLineAngle = currentLegLine.Angle;
            float nextLegLineAngle = nextLegLine.Angle;
            // find the angle that we need to turn, positive means CCW, negative is CW
            float deg = nextLegLineAngle - startLegLineAngle;
            while (deg > 180.0f) deg -= 360.0f;
            while (deg <= -180.0f) deg += 360.0f;
            // if deg is less than 0, we need to turn right, otherwise we should turn left
            mData.Leave = deg > 0 ? "port" : "stbd";

            Debug.LogFormat("to mark {0} -> startLegLineAngle : {1}°, nextLegLineAngle : {2}°, angle : {3}° -> leave : {4}",
                mData.Name, startLegLineAngle, nextLegLineAngle, deg, mData.Leave);

            if ((index = m_markData.IndexOf(mData)) < 0) {
                m_markData.Add(mData);
            } else {
                mData = m_markData[index];
            }
            // Leg data, start is the last data leg end
            LegData newLegData = new LegData();
            // The new leg starts where the previous leg ended.
            newLegData.Startmark = (int[])m_legData[m_legData.Count - 1].EndMark.Clone();
            newLegData.EndMark = new[] { mData.Id };
            newLegData.Order = m_legData.Count + 1;
            m_legData.Add(newLegData);
        }
    }

    /// <summary>
    /// Clears the lists and rebuilds the first leg with fixed ids: 1 and 2 for the start corners,
    /// and 3 (plus 4 for a gate) for its end. The cast of the start handle is used without a check,
    /// so the start line's handle must be a RuntimeHandleWithRotation.
    /// </summary>
    private void _SetStartLegLineData(RaceEditorLegLine startLegLine, RaceEditorLegLine nextLegLine)
    {
        RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
        if (basin == null) {
            return;
        }
        // First clear data, later do a cleaning of unused data
        m_beaconData.Clear();
        m_markData.Clear();
        m_legData.Clear();

        // Get connected handle
        InOutPoint outPoint = startLegLine.PointStart;
        var runtimeHandleWithRotation = outPoint.RootHandle as RuntimeHandleWithRotation;
        float radius = _BuoysRadius;
        // Create beacon data for both corner of the gate
        // Port start
        BeaconData bData = new BeaconData();
        bData.Id = 1;
        bData.IsComity = false;
        // Left corner not committee and right corner committee; ConvertDataToDisplay picks the
        // start pair by this flag.
        bData.Type = "start";
        bData.Radius = radius;
        bData.Position.x = runtimeHandleWithRotation.WorldPositionLeft.x;
        bData.Position.y = basin.SizeMeter - runtimeHandleWithRotation.WorldPositionLeft.z;

        // Starboard start
        BeaconData bData2 = new BeaconData();
        bData2.Id = 2;
        bData2.IsComity = true;
        bData2.Type = "start";
        bData2.Radius = radius;
        bData2.Position.x = runtimeHandleWithRotation.WorldPositionRight.x;
        bData2.Position.y = basin.SizeMeter - runtimeHandleWithRotation.WorldPositionRight.z;

        m_beaconData.Add(bData);
        m_beaconData.Add(bData2);

        // Mark data of starboard beacon
        MarkData mData = new MarkData();
        mData.Id = 1;
        mData.Beacon = 1;
        mData.Leave = "port";
        mData.Name = "start1";
        // Mark data of port beacon
        MarkData mData2 = new MarkData();
        mData2.Id = 2;
        mData2.Beacon = 2;
        mData2.Leave = "stbd";
        mData2.Name = "start2";

        m_markData.Add(mData);
        m_markData.Add(mData2);

        // Leg data
        LegData legData = new LegData();
        legData.Startmark = new[] { mData.Id, mData2.Id };
        // Island case
        var runtimeHandle = startLegLine.PointEnd.RootHandle;
        runtimeHandleWithRotation = runtimeHandle as RuntimeHandleWithRotation;
        if (runtimeHandleWithRotation != null) {
            // Not an island
            BeaconData bData3 = new BeaconData();
            bData3.Id = 3;
            bData3.IsComity = false;
            bData3.Radius = radius;
            bData3.Position.x = runtimeHandleWithRotation.WorldPositionLeft.x;
            bData3.Position.y = basin.SizeMeter - runtimeHandleWithRotation.WorldPositionLeft.z;

            BeaconData bData4 = new BeaconData();
            bData4.Id = 4;
            bData4.IsComity = false;
            bData4.Radius = radius;
            bData4.Position.x = runtimeHandleWithRotation.WorldPositionRight.x;
            bData4.Position.y = basin.SizeMeter - runtimeHandleWithRotation.WorldPositionRight.z;

            m_beaconData.Add(bData3);
            m_beaconData.Add(bData4);

            // Mark data of starboard beacon
            MarkData mData3 = new MarkData();
            mData3.Id = 3;
            mData3.Beacon = 3;
            mData3.Leave = "port";
            mData3.Name = "inter1";
            // Mark data of port beacon
            MarkData mData4 = new MarkData();
            mData4.Id = 4;
            mData4.Beacon = 4;
            mData4.Leave = "stbd";
            mData4.Name = "inter2";

            m_markData.Add(mData3);
            m_markData.Add(mData4);

            legData.EndMark = new[] { mData3.Id, mData4.Id };
            legData.Order = 1;
            m_legData.Add(legData);
        }
        // Island, not two distinct handle
        else {
            // A single buoy at the end of the first leg: one beacon, whose side is set by the turn
            // toward the next line.
            BeaconData bData3 = new BeaconData();
            bData3.Id = 3;
            bData3.IsComity = false;
            bData3.Radius = radius;
            bData3.Position.x = runtimeHandle.WorldPosition.x;
            bData3.Position.y = basin.SizeMeter - runtimeHandle.WorldPosition.z;
            m_beaconData.Add(bData3);

            // Mark data of port beacon
            MarkData mData3 = new MarkData();
            mData3.Id = 3;
            mData3.Beacon = 3;
            mData3.Name = "inter1";
            // Port or starboard hand depending beacons side
            float startLegLineAngle = startLegLine.Angle;
            float nextLegLineAngle = nextLegLine.Angle;
            // find the angle that we need to turn, positive means CCW, negative is CW
            float deg = nextLegLineAngle - startLegLineAngle;
            while (deg > 180.0f) deg -= 360.0f;
            while (deg <= -180.0f) deg += 360.0f;
            // if deg is less than 0, we need to turn right, otherwise we should turn left
            mData3.Leave = deg > 0 ? "port" : "stbd";

            Debug.LogFormat("to mark {0} -> startLegLineAngle : {1}°, nextLegLineAngle : {2}°, angle : {3}° -> leave : {4}",
                mData3.Name, startLegLineAngle, nextLegLineAngle, deg, mData3.Leave);

            m_markData.Add(mData3);

            legData.EndMark = new[] { mData3.Id };
            legData.Order = 1;
            m_legData.Add(legData);
        }
    }

    #endregion

    #region Other methods

    /// <summary>
    /// Returns the first line in array order whose numbers include legNumber, or null. Validate
    /// rejects duplicate numbers before any walk reaches this.
    /// </summary>
    private RaceEditorLegLine _FindLine(int legNumber, RaceEditorLegLine[] legLines)
    {
        int count = legLines != null ? legLines.Length : 0;
        for (int i = 0; i < count; ++i) {
            if (legLines[i].Numbers.Contains(legNumber)) {
                return legLines[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search; returns the first beacon with this Id, or null.
    /// </summary>
    private BeaconData _GetBeaconDataById(int id)
    {
        {
            BeaconData data;
            int numData = m_beaconData.Count;
            for (int i = 0; i < numData; ++i) {
                if ((data = m_beaconData[i]) != null && data.Id == id) {
                    return data;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search; returns the first mark with this Id, or null. Id 0 finds nothing when the
    /// marks came from the parser.
    /// </summary>
    private MarkData _GetMarkDataById(int id)
    {
        {
            MarkData data;
            int numData = m_markData.Count;
            for (int i = 0; i < numData; ++i) {
                if ((data = m_markData[i]) != null && data.Id == id) {
                    return data;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search; returns the first leg with this order, or null.
    /// </summary>
    private LegData _GetLegDataByOrder(int order)
    {
        {
            LegData data;
            int numData = m_legData.Count;
            for (int i = 0; i < numData; ++i) {
                if ((data = m_legData[i]) != null && data.Order == order) {
                    return data;
                }
            }
        }
        return null;
    }

    #endregion

    #region Server Callbacks

    void _OnDBRaceCourses(ResponseGetRaceCourses response)
    {
        // The load button needs a valid response, but the popup is set up in every case, even with
        // a null response.
        m_btnLoad.IsEnabled = response != null && response.IsValid;
        m_popupLoad.Setup(response);
    }

    void _OnDBBoatConfigs(ResponseGetBoatConfigs response)
    {
        m_btnTest.IsEnabled = response != null && response.IsValid && TutorialManager.Instance != null;
        m_popupTest.Setup(response);
    }

    void _OnDBWindConfigs(ResponseGetWindConfigs response)
    {
        // The wind buttons are enabled whatever the response holds.
        m_btnWind.IsEnabled = true;
        m_btnWindEdition.IsEnabled = true;
        m_popupWind.Setup(response);
    }

    private void _OnRaceImageUrlChange(int index)
    {
        // An index outside the list, such as 0 on an empty dropdown, clears the selected URL.
        if (index < 0 || index >= m_raceImageUrls.Count) {
            m_selectedPictureUrl = string.Empty;
            return;
        }
        m_selectedPictureUrl = m_raceImageUrls[index];
    }

    #endregion
}
