using System;
using System.Collections;
using System.Collections.Generic;

namespace Quabevia.Licensing.EntitlementContext
{
    /// <summary>
    /// Represents a container that can be manually populated with keys and values defining the context.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Implements a non‐generic <see cref="IEnumerable"/>. This gives the <see cref="ManualContextProvider"/> class the
    /// ability to support the collection initializer feature.
    /// </para>
    /// <para>
    /// You call the <see cref="Add"/> method to pass it a key and a value.
    /// </para>
    /// </remarks>
    public class ManualContextProvider : IContextProvider, IEnumerable
    {
        /// <summary>
        /// Provides access to the backing dictionary of key/value pairs.
        /// </summary>
        public IDictionary<string, string> Entries { get; }

        /// <inheritdoc />
        public Guid ContextId { get; } = Guid.NewGuid();

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualContextProvider"/> class.
        /// </summary>
        /// <param name="entries">
        /// Optional. A dictionary of key/value pairs from which to initialize the provider. If <c>null</c>
        /// is specified a new empty dictionary is used.
        /// </param>
        public ManualContextProvider(IDictionary<string, string> entries = null)
        {
            // The dictionary passed in is stored as given, not copied. Later changes to it by the
            // caller show through this provider, and Add writes into it.
            Entries = entries ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds an entry to the context.
        /// </summary>
        /// <param name="key">
        /// The string key of the element to add. Must not be <c>null</c>.
        /// </param>
        /// <param name="value">
        /// The value of the element to add. Must not be <c>null</c>.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">An element with the same key already exists in the dictionary.</exception>
        public void Add(string key, string value)
        {
            // This delegates to the dictionary. With the default Dictionary, a duplicate key
            // throws ArgumentException and a null value is accepted.
            Entries.Add(key, value);
        }

        /// <inheritdoc />
        public bool TryGetValue(string key, out string value) => Entries.TryGetValue(key, out value);

        /// <inheritdoc />
        public IEnumerable<string> Keys => Entries.Keys;

        /// <summary>
        /// Returns an enumerator that iterates through the context entries.
        /// </summary>
        /// <returns>An enumerator that iterates through the context entries.</returns>
        public IEnumerator GetEnumerator()
        {
            // Yields the key/value pairs. Together with Add, this is what allows collection
            // initializer syntax on this class.
            return Entries.GetEnumerator();
        }
    }
}
