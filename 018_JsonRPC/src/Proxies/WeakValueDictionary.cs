/*
 * Maps keys to values that it holds only weakly, and runs a callback once a value is gone. Each
 * entry pairs a WeakReference in instanceMap with Metadata in metadataMap. The Metadata ties a
 * FinalizerReporter to the value through a ConditionalWeakTable, and the reporter's Finalized
 * event leads to cleanup of both maps and the entry's onFinalized callback. All map access happens
 * under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace JsonRPC.Proxies {
    public class WeakValueDictionary<TKey, TValue> where TValue : class {
        private readonly object syncRoot = new object();
        private readonly Dictionary<TKey, WeakReference> instanceMap = new Dictionary<TKey, WeakReference>();
        private readonly Dictionary<TKey, Metadata> metadataMap = new Dictionary<TKey, Metadata>();

        private readonly Func<TKey, TValue> valueCreator;
        private readonly Action<TKey> onFinalized;

        /// <summary>
        /// GetOrCreate can override both defaults per call.
        /// </summary>
        public WeakValueDictionary(Func<TKey, TValue> valueCreator = null, Action<TKey> onFinalized = null) {
            this.valueCreator = valueCreator;
            this.onFinalized = onFinalized;
        }

        /// <summary>
        /// Clearing itself raises no onFinalized callbacks for the dropped entries.
        /// </summary>
        public void Clear() {
            lock (syncRoot) {
                instanceMap.Clear();
                metadataMap.Clear();
            }
        }

        public TValue GetOrCreate(TKey key, Func<TKey, TValue> valueCreator = null, Action<TKey> onFinalized = null) {
            lock (syncRoot) {
                var instance = ResolveExistingInstance(key);

                if (instance == null) {
                    // The creator and callback are used only when an entry is made, so those
                    // passed for a key whose value is still alive are ignored.
                    instance = CreateInstance(key, valueCreator ?? this.valueCreator, onFinalized ?? this.onFinalized);
                }

                return instance;
            }
        }

        private TValue ResolveExistingInstance(TKey key) {
            // Check if a transparent proxy object exists
            if (instanceMap.TryGetValue(key, out var weakReferenceTransparentProxy) == false) {
                return null;
            }

            // A null target means the value has been collected, even though its reporter may not
            // have fired yet.
            var transparentProxy = (TValue)weakReferenceTransparentProxy.Target;
            if (transparentProxy != null) {
                return transparentProxy;
            }

            // Transparent proxy object has been finalized. Finalization of real proxy object still in progress. Force fetching all resources immediately
            var metadata = metadataMap.Values.FirstOrDefault(m => m.WeakInstanceReference == weakReferenceTransparentProxy);
            if (metadata == null) {
                // Cannot exist (but requires somewhere a default value to return if all checks fail)
                return null;
            }

            // Finishing the cleanup now removes the stale entry and raises its callback, so that
            // CreateInstance can add the same key without a duplicate-key exception.
            this.OnInstanceFinalized(metadata);
            return null;
        }

        private TValue CreateInstance(TKey key, Func<TKey, TValue> valueCreator, Action<TKey> onFinalized) {
            var result = valueCreator(key);

            // Store object inside dictionary with WeakReference and Metadata
            var metaData = Metadata.Create(key, result, onFinalized, out var finalizerReporter);
            finalizerReporter.Finalized += OnFinalizerFinished;

            // Dictionary.Add throws if the key is still present, which is why stale entries are
            // cleared first.
            instanceMap.Add(key, metaData.WeakInstanceReference);
            metadataMap.Add(key, metaData);
            return result;
        }

        private void OnFinalizerFinished(Metadata metadata) {
            // Takes the same lock as GetOrCreate so that map changes never interleave.
            lock (this.syncRoot) {
                OnInstanceFinalized(metadata);
            }
        }

        private void OnInstanceFinalized(Metadata metadata) {
            // A report can come both from a lookup and from the reporter; the flag makes the
            // second one do nothing.
            if (metadata.IsFinalized) {
                return;
            }

            metadata.IsFinalized = true;

            // Cleanup dictionaries
            if (this.metadataMap.TryGetValue(metadata.Key, out var metaDataInMap)) {
                // An entry is removed only if it still belongs to this metadata, so a late report
                // for an old value never removes a newer value stored under the same key.
                if (metaDataInMap == metadata) {
                    this.metadataMap.Remove(metadata.Key);
                }
            }

            // Remove weak reference from instance map if it still refers the finalized instance
            if (this.instanceMap.TryGetValue(metadata.Key, out var instanceMapWeakReference)) {
                if (instanceMapWeakReference == metadata.WeakInstanceReference) {
                    this.instanceMap.Remove(metadata.Key);
                }
            }

            // Raise event
            metadata.Finalized?.Invoke(metadata.Key);
        }

        /// <summary>Provides simple metadata containter for a specified key and owner</summary>
        private class Metadata {
            public readonly TKey Key;
            public readonly Action<TKey> Finalized;
            public readonly WeakReference WeakInstanceReference;
            public bool IsFinalized;

            /// <summary>
            /// The table keeps the reporter alive exactly as long as the value without itself
            /// keeping the value alive.
            /// </summary>
            private readonly ConditionalWeakTable<TValue, FinalizerReporter<Metadata>> instanceMapFinalizers = new ConditionalWeakTable<TValue, FinalizerReporter<Metadata>>();

            private Metadata(TKey key, TValue instance, Action<TKey> finalized, FinalizerReporter<Metadata> finalizer) {
                this.Key = key;
                this.Finalized = finalized;
                this.WeakInstanceReference = new WeakReference(instance);
                this.instanceMapFinalizers.Add(instance, finalizer);

                // We cannot add the object as constructor parameter since this object instance must be stored externally
                finalizer.Data = this;
            }

            public static Metadata Create(TKey key, TValue instance, Action<TKey> finalized, out FinalizerReporter<Metadata> finalizer) {
                finalizer = new FinalizerReporter<Metadata>();
                return new Metadata(key, instance, finalized, finalizer);
            }
        }
    }
}
