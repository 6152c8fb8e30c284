// Stand-in for the ILNumerics renderer's scene graph: holds the nodes, draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ILNumerics.Drawing {
    /// <summary>A node of the scene, identified by its tag.</summary>
    public class ILNode {
        public object Tag { get; set; }
    }

    /// <summary>A node holding other nodes.</summary>
    public class ILGroup : ILNode, IEnumerable<ILNode> {
        public List<ILNode> Children { get; } = new List<ILNode>();

        public void Add(ILNode node) {
            Children.Add(node);
        }

        /// <summary>Every node of type T below this group, at any depth.</summary>
        public IEnumerable<T> Find<T>() where T : ILNode {
            foreach (ILNode child in Children) {
                if (child is T) yield return (T)child;
                var group = child as ILGroup;
                if (group != null)
                    foreach (T below in group.Find<T>()) yield return below;
            }
        }

        /// <summary>Every node of type T below this group whose tag equals <paramref name="tag"/>.</summary>
        public IEnumerable<T> Find<T>(object tag) where T : ILNode {
            return Find<T>().Where(node => Equals(node.Tag, tag));
        }

        public T First<T>() where T : ILNode {
            return Find<T>().FirstOrDefault();
        }

        public IEnumerator<ILNode> GetEnumerator() { return Children.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The root of a scene.</summary>
    public class ILScene : ILGroup { }

    /// <summary>The positions of a shape, as an n × 3 array: one row per position, none at first.</summary>
    public class ILPositionBuffer {
        public ILArray<float> Storage { get; set; } = ILMath.zeros<float>(0, 3);
    }

    public class ILLines : ILNode {
        public ILPositionBuffer Positions { get; } = new ILPositionBuffer();
    }

    public class ILPoints : ILNode {
        public ILArray<float> Positions { get; set; }
        public ILArray<float> Colors { get; set; }
        public int Size { get; set; }
    }

    public class ILLabel : ILNode {
        public string Text { get; set; }
    }

    public struct Vector3 {
        public float X, Y, Z;

        public Vector3(double x, double y, double z) {
            X = (float)x; Y = (float)y; Z = (float)z;
        }
    }
}
