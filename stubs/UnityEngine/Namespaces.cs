// Stand-in for Unity: namespaces the scripts name in `using` and that hold nothing they call.
namespace UnityEngine { }
namespace UnityEngine.UI { }
namespace UnityEngine.EventSystems { }
namespace UnityEngine.Events { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Networking { }
namespace UnityEngine.Networking.NetworkSystem { }
namespace UnityEngine.Rendering { }
namespace UnityEngine.Audio { }
namespace UnityEngine.Assertions { }
namespace UnityEngine.Purchasing { }
namespace UnityEngine.Purchasing.Security { }
