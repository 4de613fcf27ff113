// Stand-in for the Welririx platform: the applet's named component list (Welririx.Core.Business). Not the real product.
using System.Collections;
using System.Collections.Generic;
using Welririx.Core.AccessControl;

namespace Welririx.Core.Business
{
    public class ComponentList : IEnumerable
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, IComponent> _items = new Dictionary<string, IComponent>();

        public ComponentList()
        {
        }

        public ComponentList(IAccessUser user)
        {
            CurrentUser = user;
        }

        public IAccessUser CurrentUser { get; set; }

        public int Count
        {
            get { return _names.Count; }
        }

        public IComponent this[string name]
        {
            get { return GetByID(name); }
            set { Add(name, value); }
        }

        public void Add(string name, IComponent comp)
        {
            if (!_items.ContainsKey(name))
            {
                _names.Add(name);
            }
            _items[name] = comp;
        }

        public void Add(IComponent comp, string name)
        {
            Add(name, comp);
        }

        public IComponent GetByID(string name)
        {
            IComponent c;
            return name != null && _items.TryGetValue(name, out c) ? c : null;
        }

        public T GetById<T>(string name)
        {
            object c = GetByID(name);
            return c is T ? (T)c : default(T);
        }

        public bool Contains(string name)
        {
            return name != null && _items.ContainsKey(name);
        }

        public void Remove(string name)
        {
            if (Contains(name))
            {
                _items.Remove(name);
                _names.Remove(name);
            }
        }

        public void Clear()
        {
            _items.Clear();
            _names.Clear();
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            List<DictionaryEntry> entries = new List<DictionaryEntry>();
            foreach (string name in _names)
            {
                entries.Add(new DictionaryEntry(name, _items[name]));
            }
            return new Enumerator(entries);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class Enumerator : IDictionaryEnumerator
        {
            private readonly List<DictionaryEntry> _entries;
            private int _index = -1;

            public Enumerator(List<DictionaryEntry> entries)
            {
                _entries = entries;
            }

            public DictionaryEntry Entry
            {
                get { return _entries[_index]; }
            }

            public object Key
            {
                get { return Entry.Key; }
            }

            public object Value
            {
                get { return Entry.Value; }
            }

            public object Current
            {
                get { return Entry; }
            }

            public bool MoveNext()
            {
                return ++_index < _entries.Count;
            }

            public void Reset()
            {
                _index = -1;
            }
        }
    }
}
