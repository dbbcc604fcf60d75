// Stand-in for namespaces the code only imports (DOTween, MonsterLove StateMachine, M4u, BackEnd, ObjectPrefabLists, Common, Thing.Normal2D.Talent, UnityGameMasterpiece, .NET Framework's System.Runtime.Remoting.Messaging): nothing from them is used.
namespace DG.Tweening { static class NamespacePlaceholder { } }
namespace MonsterLove.StateMachine { static class NamespacePlaceholder { } }
namespace M4u { static class NamespacePlaceholder { } }
namespace BackEnd { static class NamespacePlaceholder { } }
namespace ObjectPrefabLists { static class NamespacePlaceholder { } }
namespace Common { static class NamespacePlaceholder { } }
namespace Common.MyValueConverters { static class NamespacePlaceholder { } }
namespace Common.Utilities { static class NamespacePlaceholder { } }
namespace Thing.Normal2D.Talent { static class NamespacePlaceholder { } }
namespace Thing.Normal2D.Talent.SimpleCalcurators { static class NamespacePlaceholder { } }
namespace Thing.Normal2D.Talent.UnityGameMasterpiece { static class NamespacePlaceholder { } }
namespace UnityGameMasterpiece { static class NamespacePlaceholder { } }
namespace UnityGameMasterpiece.Thing.Normal2D.Talent { static class NamespacePlaceholder { } }
namespace System.Runtime.Remoting.Messaging { static class NamespacePlaceholder { } }
