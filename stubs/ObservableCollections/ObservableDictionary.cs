// Stand-in for ObservableCollections: ObservableDictionary with its add events as an R3 observable.
using System.Collections.Generic;
using R3;

namespace ObservableCollections
{
    public readonly struct DictionaryAddEvent<TKey, TValue>
    {
        public DictionaryAddEvent(TKey key) => Key = key;

        public TKey Key { get; }
    }

    public class ObservableDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new();
        private readonly Subject<DictionaryAddEvent<TKey, TValue>> _added = new();

        public TValue this[TKey key] => _dictionary[key];

        public void Add(TKey key, TValue value)
        {
            _dictionary.Add(key, value);
            _added.OnNext(new DictionaryAddEvent<TKey, TValue>(key));
        }

        /// <summary>
        /// Unlike the library's dictionary, Remove here raises no event for observers.
        /// </summary>
        public bool Remove(TKey key) => _dictionary.Remove(key);

        public Observable<DictionaryAddEvent<TKey, TValue>> ObserveDictionaryAdd() => _added;
    }
}
