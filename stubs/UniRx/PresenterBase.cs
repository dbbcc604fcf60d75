// Stand-in for UniRx's PresenterBase: a MonoBehaviour tree that initializes from its root presenter, in UniRx's order.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UniRx
{
    public interface IPresenter
    {
        IPresenter Parent { get; }
        GameObject gameObject { get; }
    }

    interface IPresenterNode : IPresenter
    {
        void SetParent(IPresenter parent);
        void InitializeTree();
        IEnumerable<IPresenterNode> LiveChildren();
    }

    /// <summary>
    /// The root (a presenter no live presenter lists among its Children) initializes on its Start: its BeforeInitialize,
    /// then each child's whole tree (BeforeInitialize, the child's children, Initialize), then its own Initialize.
    /// Children set their argument through PropagateArgument, called by the parent's BeforeInitialize.
    /// </summary>
    public abstract class PresenterBase<T> : MonoBehaviour, IPresenterNode
    {
        protected static readonly IPresenter[] EmptyChildren = new IPresenter[0];
        T argument;
        bool initialized;

        public IPresenter Parent { get; private set; }
        protected abstract IPresenter[] Children { get; }
        protected abstract void BeforeInitialize(T argument);
        protected abstract void Initialize(T argument);
        protected virtual void OnAwake() { }

        public void PropagateArgument(T argument) { this.argument = argument; }

        void Awake()
        {
            OnAwake();
            foreach (var child in ((IPresenterNode)this).LiveChildren()) child.SetParent(this);
        }

        void Start()
        {
            if (Parent != null || initialized) return;
            var parent = Engine.Objects.ToArray().SelectMany(o => o.GetComponents<IPresenterNode>())
                .FirstOrDefault(p => p != (IPresenterNode)this && p.LiveChildren().Contains(this));
            if (parent != null) { Parent = parent; return; }
            ((IPresenterNode)this).InitializeTree();
        }

        void IPresenterNode.SetParent(IPresenter parent) { Parent = parent; }

        void IPresenterNode.InitializeTree()
        {
            if (initialized) return;
            initialized = true;
            BeforeInitialize(argument);
            foreach (var child in ((IPresenterNode)this).LiveChildren()) { child.SetParent(this); child.InitializeTree(); }
            Initialize(argument);
        }

        IEnumerable<IPresenterNode> IPresenterNode.LiveChildren()
        {
            IPresenter[] children;
            // A Children getter that throws counts as no children in this stub, unlike UniRx,
            // where the exception reaches the caller.
            try { children = Children; } catch (Exception) { children = null; }
            return (children ?? EmptyChildren).OfType<IPresenterNode>().Where(c => c is UnityEngine.Object o && o).ToArray();
        }
    }

    public abstract class PresenterBase : PresenterBase<Unit>
    {
        protected sealed override void BeforeInitialize(Unit argument) { BeforeInitialize(); }
        protected sealed override void Initialize(Unit argument) { Initialize(); }
        protected abstract void BeforeInitialize();
        protected abstract void Initialize();
    }
}
