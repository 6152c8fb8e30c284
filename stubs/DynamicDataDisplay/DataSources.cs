// Stand-in for DynamicDataDisplay's data sources: they map items to points for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Research.DynamicDataDisplay.DataSources {
    /// <summary>A source of points; a coordinate that a source does not map is NaN.</summary>
    public interface IPointDataSource {
        IEnumerable<Point> GetPoints();
    }

    public class EnumerableDataSource<T> : IPointDataSource {
        protected IEnumerable<T> Data;
        private Func<T, double> m_x, m_y;
        private readonly Dictionary<DependencyProperty, Func<T, object>> m_mappings = new Dictionary<DependencyProperty, Func<T, object>>();

        public EnumerableDataSource(IEnumerable<T> data) {
            Data = data;
        }

        public void SetXMapping(Func<T, double> mapping) { m_x = mapping; }
        public void SetYMapping(Func<T, double> mapping) { m_y = mapping; }

        /// <summary>Maps each item to a value of a property of its marker (e.g. the tool tip).</summary>
        public void AddMapping(DependencyProperty property, Func<T, object> mapping) {
            m_mappings[property] = mapping;
        }

        public IEnumerable<Point> GetPoints() {
            return Data.Select(d => new Point(m_x == null ? double.NaN : m_x(d), m_y == null ? double.NaN : m_y(d))).ToList();
        }
    }

    public class ObservableDataSource<T> : EnumerableDataSource<T> {
        private readonly List<T> m_items;

        public ObservableDataSource() : this(new T[0]) { }

        public ObservableDataSource(IEnumerable<T> data) : base(null) {
            m_items = new List<T>(data);
            Data = m_items;
        }

        /// <summary>Appends an item on the dispatcher's thread.</summary>
        public void AppendAsync(Dispatcher dispatcher, T item) {
            dispatcher.BeginInvoke(new Action(() => m_items.Add(item)));
        }
    }

    /// <summary>Joins sources: each point takes the coordinates that one of the sources maps.</summary>
    public class CompositeDataSource : IPointDataSource {
        private readonly IPointDataSource[] m_sources;

        public CompositeDataSource(params IPointDataSource[] sources) {
            m_sources = sources;
        }

        public IEnumerable<Point> GetPoints() {
            return m_sources.Select(s => s.GetPoints()).Aggregate((a, b) => a.Zip(b, (p, q) =>
                new Point(double.IsNaN(p.X) ? q.X : p.X, double.IsNaN(p.Y) ? q.Y : p.Y))).ToList();
        }
    }
}
