// Stand-in for namespaces the code only imports (DOTween, MonsterLove StateMachine, M4u, BackEnd, ObjectPrefabLists): nothing from them is used.
namespace DG.Tweening { static class NamespacePlaceholder { } }
namespace MonsterLove.StateMachine { static class NamespacePlaceholder { } }
namespace M4u { static class NamespacePlaceholder { } }
namespace BackEnd { static class NamespacePlaceholder { } }
namespace ObjectPrefabLists { static class NamespacePlaceholder { } }
