// Namespaces the game imports from outside libraries (platform services, analytics, JSON, REST, Facebook, UI) whose
// types it does not use here.
namespace Standalone { internal class NamespaceAnchor { } }
namespace LitJson { internal class NamespaceAnchor { } }
namespace FFStats { internal class NamespaceAnchor { } }
namespace AchievmentManager { internal class NamespaceAnchor { } }
namespace PowerUps { internal class NamespaceAnchor { } }
namespace DalsaZo { internal class NamespaceAnchor { } }
namespace DalsaZo.ExtensionMethods { internal class NamespaceAnchor { } }
namespace DalsaZo.Analytics { internal class NamespaceAnchor { } }
namespace P31RestKit.Transport { internal class NamespaceAnchor { } }
namespace P31RestKit.Requests { internal class NamespaceAnchor { } }
namespace Facebook { internal class NamespaceAnchor { } }
namespace UnityEngine.UI { internal class NamespaceAnchor { } }
