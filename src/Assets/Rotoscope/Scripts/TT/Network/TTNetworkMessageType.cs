// message ids used by TTNetworkServer: the values of TTNetwork.NetworkMessageType under the server's names
public class TTNetworkMessageType
{
    /// <summary>
    /// Every eC2S_ constant in this block takes the C2S_ value of the same event; being const, each
    /// can stand as a case label in a switch over a received id, and its value is fixed into the
    /// code that uses it when that code is compiled.
    /// </summary>
    public const short eC2S_ClientConnect = TTNetwork.NetworkMessageType.C2S_ClientConnect;
    public const short eC2S_RequestClientList = TTNetwork.NetworkMessageType.C2S_RequestClientList;
    public const short eC2S_AddDrawCommandAnimationAdd = TTNetwork.NetworkMessageType.C2S_AddDrawCommandAnimationAdd;
    public const short eC2S_AddDrawCommandAnimationDelete = TTNetwork.NetworkMessageType.C2S_AddDrawCommandAnimationDelete;
    /// <summary>
    /// The server name drops the word Line: eC2S_AddDrawCommandAddPoint holds
    /// C2S_AddDrawCommandLineAddPoint, and eAddDrawCommandAddPoint further down does the same with
    /// the S2AC_ value.
    /// </summary>
    public const short eC2S_AddDrawCommandAddPoint = TTNetwork.NetworkMessageType.C2S_AddDrawCommandLineAddPoint;
    public const short eC2S_AddDrawCommandLineInit = TTNetwork.NetworkMessageType.C2S_AddDrawCommandLineInit;
    public const short eC2S_AddDrawCommandLineFinish = TTNetwork.NetworkMessageType.C2S_AddDrawCommandLineFinish;
    public const short eC2S_AddDrawCommandNodeCreateLayer = TTNetwork.NetworkMessageType.C2S_AddDrawCommandNodeCreateLayer;
    public const short eC2S_AddDrawCommandNodeCreateGroup = TTNetwork.NetworkMessageType.C2S_AddDrawCommandNodeCreateGroup;
    public const short eC2S_AddDrawCommandNodeCreateImage = TTNetwork.NetworkMessageType.C2S_AddDrawCommandNodeCreateImage;
    public const short eC2S_AddDrawCommandNodeCreateViewport = TTNetwork.NetworkMessageType.C2S_AddDrawCommandNodeCreateViewport;
    public const short eC2S_AddDrawCommandNodeDelete = TTNetwork.NetworkMessageType.C2S_AddDrawCommandNodeDelete;
    public const short eC2S_AddDrawCommandIncludeFile = TTNetwork.NetworkMessageType.C2S_AddDrawCommandIncludeFile;
    /// <summary>
    /// The NodeSync, NodeLock and NodeBake ids reappear in the same order in the unprefixed block
    /// further down, each there with its S2AC_ value.
    /// </summary>
    public const short eC2S_NodeSyncTransform = TTNetwork.NetworkMessageType.C2S_NodeSyncTransform;
    public const short eC2S_NodeSyncAlpha = TTNetwork.NetworkMessageType.C2S_NodeSyncAlpha;
    public const short eC2S_NodeSyncDepth = TTNetwork.NetworkMessageType.C2S_NodeSyncDepth;
    public const short eC2S_NodeSyncAnimationSpeed = TTNetwork.NetworkMessageType.C2S_NodeSyncAnimationSpeed;
    public const short eC2S_NodeLock = TTNetwork.NetworkMessageType.C2S_NodeLock;
    public const short eC2S_NodeLockActive = TTNetwork.NetworkMessageType.C2S_NodeLockActive;
    public const short eC2S_NodeBake = TTNetwork.NetworkMessageType.C2S_NodeBake;
    public const short eC2S_TimeSync = TTNetwork.NetworkMessageType.C2S_TimeSync;
    /// <summary>
    /// Here the names differ only in spelling: eC2S_AnimationsTimeSync holds
    /// C2S_AnimationTimesSync, and eC2S_AnimationsOffsets two lines on holds C2S_AnimationsOffset.
    /// </summary>
    public const short eC2S_AnimationsTimeSync = TTNetwork.NetworkMessageType.C2S_AnimationTimesSync;
    public const short eC2S_AnimationsPlayPause = TTNetwork.NetworkMessageType.C2S_AnimationsPlayPause;
    public const short eC2S_AnimationsOffsets = TTNetwork.NetworkMessageType.C2S_AnimationsOffset;
    public const short eC2S_AnimationStrengthLinear = TTNetwork.NetworkMessageType.C2S_AnimationStrengthLinear;
    public const short eC2S_AnimationManualControl = TTNetwork.NetworkMessageType.C2S_AnimationManualControl;
    public const short eC2S_BackgroundColor = TTNetwork.NetworkMessageType.C2S_BackgroundColor;
    public const short eC2S_AimTrailCreate = TTNetwork.NetworkMessageType.C2S_AimTrailCreate;
    public const short eC2S_AimTrailDestroy = TTNetwork.NetworkMessageType.C2S_AimTrailDestroy;
    public const short eC2S_AimTrailSetPosition = TTNetwork.NetworkMessageType.C2S_AimTrailSetPosition;
    /// <summary>
    /// Only these two C2S_ ids, the big-data header and chunk, have no counterpart among the S2AC_
    /// constants; the nearest names are the C2C_ ids further down.
    /// </summary>
    public const short eC2S_SendBigDataHeader = TTNetwork.NetworkMessageType.C2S_SendBigDataHeader;
    public const short eC2S_SendBigDataChunk = TTNetwork.NetworkMessageType.C2S_SendBigDataChunk;
    /// <summary>
    /// eC2S_LayerSetPointCount closes the C2S_ block; its S2AC_ counterpart eLayerSetPointCount
    /// closes the whole class.
    /// </summary>
    public const short eC2S_LayerSetPointCount = TTNetwork.NetworkMessageType.C2S_LayerSetPointCount;

    /// <summary>
    /// The one S2C_MessageReceived id, kept under a name without a direction prefix.
    /// </summary>
    public const short eSendMessageReceived = TTNetwork.NetworkMessageType.S2C_MessageReceived;

    /// <summary>
    /// The C2C_ big-data ids appear twice: eC2C_SendBigDataHeader and eSendBigDataHeader are the
    /// same number, as are the two chunk constants, so a switch using both names of one pair would
    /// not compile because of a duplicate case label.
    /// </summary>
    public const short eC2C_SendBigDataHeader = TTNetwork.NetworkMessageType.C2C_SendBigDataHeader;
    public const short eC2C_SendBigDataChunk = TTNetwork.NetworkMessageType.C2C_SendBigDataChunk;
    public const short eSendBigDataHeader = TTNetwork.NetworkMessageType.C2C_SendBigDataHeader;
    public const short eSendBigDataChunk = TTNetwork.NetworkMessageType.C2C_SendBigDataChunk;

    /// <summary>
    /// The reply to eC2S_RequestClientList: the server name says SendClientList, the value is
    /// S2C_ReplyClientList.
    /// </summary>
    public const short eS2C_SendClientList = TTNetwork.NetworkMessageType.S2C_ReplyClientList;

    /// <summary>
    /// These two keep the eS2AC_ prefix; from eAddDrawCommandAnimationAdd on, the S2AC_ constants
    /// carry no prefix at all.
    /// </summary>
    public const short eS2AC_ClientConnected = TTNetwork.NetworkMessageType.S2AC_ClientConnected;
    public const short eS2AC_ClientDisconnected = TTNetwork.NetworkMessageType.S2AC_ClientDisconnected;
    /// <summary>
    /// From here to the end the names follow the eC2S_ list from eC2S_AddDrawCommandAnimationAdd in
    /// the same order, minus its big-data pair and without the prefix, each holding the S2AC_ value
    /// of the same event.
    /// </summary>
    public const short eAddDrawCommandAnimationAdd = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandAnimationAdd;
    public const short eAddDrawCommandAnimationDelete = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandAnimationDelete;
    public const short eAddDrawCommandAddPoint = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandLineAddPoint;
    public const short eAddDrawCommandLineInit = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandLineInit;
    public const short eAddDrawCommandLineFinish = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandLineFinish;
    public const short eAddDrawCommandNodeCreateLayer = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandNodeCreateLayer;
    public const short eAddDrawCommandNodeCreateGroup = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandNodeCreateGroup;
    public const short eAddDrawCommandNodeCreateImage = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandNodeCreateImage;
    public const short eAddDrawCommandNodeCreateViewport = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandNodeCreateViewport;
    public const short eAddDrawCommandNodeDelete = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandNodeDelete;
    public const short eAddDrawCommandIncludeFile = TTNetwork.NetworkMessageType.S2AC_AddDrawCommandIncludeFile;
    public const short eNodeSyncTransform = TTNetwork.NetworkMessageType.S2AC_NodeSyncTransform;
    public const short eNodeSyncAlpha = TTNetwork.NetworkMessageType.S2AC_NodeSyncAlpha;
    public const short eNodeSyncDepth = TTNetwork.NetworkMessageType.S2AC_NodeSyncDepth;
    public const short eNodeSyncAnimationSpeed = TTNetwork.NetworkMessageType.S2AC_NodeSyncAnimationSpeed;
    public const short eNodeLock = TTNetwork.NetworkMessageType.S2AC_NodeLock;
    public const short eNodeLockActive = TTNetwork.NetworkMessageType.S2AC_NodeLockActive;
    public const short eNodeBake = TTNetwork.NetworkMessageType.S2AC_NodeBake;
    public const short eTimeSync = TTNetwork.NetworkMessageType.S2AC_TimeSync;
    /// <summary>
    /// Several names here differ from their values: eAnimationsSyncTime holds
    /// S2AC_AnimationsTimeSync, eAnimationsPlayPause holds S2AC_AnimationPlayPause,
    /// eAnimationsOffset holds S2AC_AnimationOffset, eLinearAnimationStrength holds
    /// S2AC_AnimationStrengthLinear.
    /// </summary>
    public const short eAnimationsSyncTime = TTNetwork.NetworkMessageType.S2AC_AnimationsTimeSync;
    public const short eAnimationsPlayPause = TTNetwork.NetworkMessageType.S2AC_AnimationPlayPause;
    public const short eAnimationsOffset = TTNetwork.NetworkMessageType.S2AC_AnimationOffset;
    public const short eLinearAnimationStrength = TTNetwork.NetworkMessageType.S2AC_AnimationStrengthLinear;
    public const short eAnimationsManualControl = TTNetwork.NetworkMessageType.S2AC_AnimationManualControl;
    public const short eBackgroundColor = TTNetwork.NetworkMessageType.S2AC_BackgroundColor;
    public const short eAimTrailCreate = TTNetwork.NetworkMessageType.S2AC_AimTrailCreate;
    public const short eAimTrailDestroy = TTNetwork.NetworkMessageType.S2AC_AimTrailDestroy;
    public const short eAimTrailSetPosition = TTNetwork.NetworkMessageType.S2AC_AimTrailSetPosition;
    public const short eLayerSetPointCount = TTNetwork.NetworkMessageType.S2AC_LayerSetPointCount;
}
