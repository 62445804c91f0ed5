/*
 * Keeps an in-memory list of grid rows and stores it as one blob attribute on a configuration
 * object. A factory supplied at construction builds each row and runs hooks before loading, after
 * loading and before storing. The constructor loads at once through ReadFromConfigObject, which
 * either decodes the blob (count, then version, then the rows) or lets the factory generate
 * default content. Serialize and WriteContainerBlob save the list back, and the m_Saving flag
 * makes the container ignore the change notification caused by its own write. Clients can take
 * reference-counted subscriptions to attribute changes, which reload the rows and raise
 * CommitEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Siemens.Automation.DomainServices.Interfaces;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Container for the rows of a grid that are stored as a blob attribute of a configuration object.
    /// </summary>
    public class NcmGridContainer : IEnumerable<NcmGridItem>, IDisposable
    {
        /// <summary>
        /// True only when both enableListening and persistent were passed, so a non-persistent
        /// container never subscribes to the config object.
        /// </summary>
        private bool m_EnableListening;
        private bool m_Persistent;
        /// <summary>
        /// Set only for the duration of WriteContainerBlob, so that reads and change notifications
        /// triggered by the container's own write are ignored.
        /// </summary>
        private bool m_Saving;
        private List<NcmGridItem> m_Content;
        private String m_BlobName;
        private IConfigObject m_ConfigObject;
        private NcmGridItemFactory m_Factory;
        /// <summary>
        /// Number of outstanding ListenToChange = true requests; the ObjectChanged handler is
        /// attached while this is above zero.
        /// </summary>
        private int m_ListeningClients;
        private bool m_IsDisposed;

        #region Public interface

        /// <summary>
        /// Creates an instance of NcmGridContainer
        /// </summary>
        /// <param name="configObject">Configuration object that contains the grid
        ///                            blob as attribute.</param>
        /// <param name="blobName"> Name of the attribute that contains the grid blob.</param>
        /// <param name="factory">Each grid class has an own factory class that inherits from
        ///      NcmGridItemFactory. This class reads and stores runtime type information.</param>
        /// <param name="persistent">If set, changes on the container are stored in the configuration object.</param>
        /// <param name="enableListening">If set, changes on the config object are read into the container.</param>
        public NcmGridContainer(IConfigObject configObject, String blobName,
                         NcmGridItemFactory factory, bool persistent = true, bool enableListening = false)
        {
            // Listening needs a stored blob to reload from, so it is forced off for non-persistent
            // containers.
            m_EnableListening = enableListening && persistent;
            m_Persistent = persistent;
            m_BlobName = blobName;
            m_ConfigObject = configObject;
            m_Content = new List<NcmGridItem>();

            m_Factory = factory;
            if (m_Factory != null)
            {
                // The factory gets a back reference before the first read, so its load hooks can
                // already reach this container.
                m_Factory.Container = this;
            }

            // Rows are available right after construction: decoded from the blob, or generated by
            // the factory when there is no persisted content.
            ReadFromConfigObject();
        }

        public NcmGridItemFactory Factory
        {
            get { return m_Factory; }
        }

        public List<NcmGridItem> Data
        {
            get { return m_Content; }
        }

        public IConfigObject ConfigObject
        {
            get { return m_ConfigObject; }
        }

        public NcmGridItem this[int index]
        {
            get { return m_Content[index]; }
        }

        public void Commit(object sender)
        {
            // Asks handlers to store (store = true) with no parameters and no commit delegate; the
            // false flag marks the request as not coming from an undo.
            var arg = new NcmGridCommitEventArgs(null, true, false);
            CommitEvent?.Invoke(sender, arg);
        }

        public void Commit(object sender, object parameters, bool store, CommitChangesDelegate commitMethod)
        {
            var arg = new NcmGridCommitEventArgs(parameters, store, false)
            {
                CommitChanges = commitMethod
            };
            CommitEvent?.Invoke(sender, arg);
        }

        public void Add(NcmGridItem item)
        {
            m_Content.Add(item);
        }

        public void Add(List<NcmGridItem> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    m_Content.Add(item);
                }
            }
        }

        /// <summary>
        /// Removes from the end of the given list backwards and persists once at the end; an empty
        /// or null list writes nothing.
        /// </summary>
        public void Remove(IList<NcmGridItem> toDelete)
        {
            if (toDelete != null)
            {
                int count = toDelete.Count;
                for (int idx = count - 1; idx >= 0; idx--)
                {
                    m_Content.Remove(toDelete[idx]);
                }
                if (count > 0)
                {
                    WriteToConfigObject();
                }
            }
        }

        /// <summary>
        /// Removes only from memory; unlike the list overload it does not write the blob, so a
        /// caller must call WriteToConfigObject itself.
        /// </summary>
        public void Remove(NcmGridItem toDelete)
        {
            if (toDelete != null)
            {
                m_Content.Remove(toDelete);
            }
        }

        public bool MaxRowCountAchieved
        {
            get
            {
                // A MaxRowCount of 0 means unlimited. With a maximum of 5, four rows give false
                // and five or more give true.
                return (Factory.MaxRowCount != 0) && !(Data.Count < Factory.MaxRowCount);
            }
        }

        public bool IsPersistent
        {
            get
            {
                return m_Persistent;
            }
        }

        public String AttributeName
        {
            get
            {
                return m_BlobName;
            }
        }

        public bool Invalidate()
        {
            return true;
        }

        /// <summary>
        /// Reading is true only for a persistent container with at least one active subscription.
        /// </summary>
        public bool ListenToChange
        {
            get
            {
                return (m_Persistent) && (m_ListeningClients > 0);
            }

            set
            {
                // Requests are silently ignored when listening was not enabled, so
                // m_ListeningClients stays 0.
                if (m_EnableListening == false)
                    return;

                // Reference counting: two true requests followed by one false leave the handler
                // attached; it is detached only when the count returns to 0, and extra false
                // requests at 0 do nothing.
                if (value == true)
                {
                    m_ListeningClients++;
                    if (m_ListeningClients == 1)
                    {
                        m_ConfigObject.Events.ObjectChanged += OnConfigObjectChanged;
                    }
                }
                else
                {
                    if (m_ListeningClients > 0)
                    {
                        m_ListeningClients--;
                        if (m_ListeningClients == 0)
                        {
                            m_ConfigObject.Events.ObjectChanged -= OnConfigObjectChanged;
                        }
                    }
                }
            }
        }

        #endregion

        #region Internal methods

        public void ReadFromConfigObject()
        {
            // Prevents reloading the blob while this container is writing it.
            if (m_Saving)
                return;            

            if (m_Persistent)
            {
                var blob = Helper.GetCoreBlobAttrFromCfgObj(m_ConfigObject, m_BlobName);
                // if attribute doesn't exist, no content should be read, do nothing
                if (blob != null)
                {
                    if (blob.Length > 0)
                    {
                        this.Deserialize(blob);
                    }
                    else
                    {
                        m_Content.Clear();
                        GenerateContent();
                    }
                }
            }
            else
            {
                // Non-persistent containers never read a blob; the factory fills the list through
                // its load hooks, without clearing it first.
                GenerateContent();
            }
        }

        public void WriteToConfigObject()
        {
            if (m_Persistent)
            {
                WriteContainerBlob(this.Serialize());
            }
            else
            {
                // Without a blob to write, the factory still gets its pre-store hook, with a null
                // writer.
                if (m_Factory != null)
                {
                    m_Factory.PreStoreActions(m_Content, null);
                }
            }
        }

        public void Deserialize(CoreBlob blob)
        {
            // Without a factory no rows can be built, so the current content is kept.
            if (m_Factory == null)
                return;

            // Content is cleared before PrepareBlobToRead, so if that returns null the container
            // is left empty.
            m_Content.Clear();

            blob = m_Factory.PrepareBlobToRead(blob);
            if (blob == null)
                return;

            int numberOfElements;

            int version;
            // The header is read in the same order Serialize writes it: row count first, then the
            // version, which is also passed to each row.
            BlobCreator bin = NcmGridBlobCreator(blob, out numberOfElements, out version);

            // The factory may read its own data from the blob before the rows; this must mirror
            // PreStoreActions in Serialize.
            m_Factory.PreLoadActions(m_Content, bin);

            for (int idx = 0; idx < numberOfElements; idx++)
            {
                NcmGridItem item = m_Factory.Default(bin, version);
                // A row whose Deserialize returns false is dropped, so the loaded count can be
                // lower than numberOfElements.
                if (item.Deserialize(bin, version))
                {
                    m_Content.Add(item);
                }
            }

            m_Factory.PostLoadActions(m_Content, version);
        }

        /// <summary>
        /// Public and static so a blob's header can be read without a container; the returned
        /// reader is positioned at the data after the two header integers.
        /// </summary>
        public static BlobCreator NcmGridBlobCreator(CoreBlob blob, out int anz, out int version)
        {
            var bin = new BlobCreator(blob);
            anz = bin.DeSerializeInt();
            version = bin.DeSerializeInt();
            // version More or equal 13.00.10.0000
            if (version >= 13001000)
            {
                // Versions at or above this threshold switch the reader to encoded mode for
                // everything after the header.
                bin.Encode = true;
            }

            return bin;
        }

        public CoreBlob Serialize()
        {
            int length = m_Content.Count;
            var bin = new BlobCreator(length);
            // version More or equal 13.00.10.0000
            if (m_Factory.Version() >= 13001000)
            {
                bin.Encode = true;
            }
            bin.SerializeInt(length);       // for the backward compatibility before v13SP1
            bin.SerializeInt(m_Factory.Version());        // for the forward compatibility after v13SP1

            // Factory data goes between the header and the rows, matching the read order in
            // Deserialize.
            m_Factory.PreStoreActions(m_Content, bin);

            foreach (var item in m_Content)
            {
                item.Serialize(bin);
            }

            // The factory may transform the finished blob; Deserialize undoes this with
            // PrepareBlobToRead before reading.
            return m_Factory.PrepareBlobToWrite(bin.ToBlob());
        }

        #endregion

        #region Private methods

        private void WriteContainerBlob(CoreBlob coreBlob)
        {
            // A null blob means nothing is written and the attribute keeps its previous value.
            if (coreBlob == null)
                return;

            // Setting the attribute can raise ObjectChanged synchronously; the flag makes
            // OnConfigObjectChanged skip that echo of this container's own write.
            m_Saving = true;

            Helper.SetCoreBlobAttrOfCfgObj(m_ConfigObject, m_BlobName, coreBlob);

            m_Saving = false;
        }

        private void GenerateContent()
        {
            if (m_Factory != null)
            {
                m_Factory.PreLoadActions(m_Content, null);
                m_Factory.PostLoadActions(m_Content, m_Factory.Version());
            }
        }

        private void OnConfigObjectChanged(object sender, ConfigObjectEventArgs args)
        {
            if (m_Saving)
                return;

            if (args == null)
                return;

            var oca = args as ObjectChangedEventArgs;
            // Only changes to this container's own attribute trigger a reload; changes to other
            // attributes of the same object are ignored.
            if ((oca == null) || (oca.Attribute != m_BlobName))
                return;

            ReadFromConfigObject();

            // After reloading, handlers are notified with store = false, since the data came from
            // the config object, and with the flag saying whether the change was created during an
            // undo.
            CommitEvent?.Invoke(sender, new NcmGridCommitEventArgs(null, false, oca.CreatedDuringUndo));
        }
        #endregion

        /// <summary>
        /// Thrown command should cause the caller to commit changes made to the grid
        /// </summary>
        public event EventHandler<NcmGridCommitEventArgs> CommitEvent;

        #region Dispose pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A repeated Dispose does nothing. After disposal Data and ConfigObject return null,
            // and the container no longer listens to the config object.
            if (disposing && !m_IsDisposed)
            {
                // All subscriptions are dropped at once, whatever their count, so the config
                // object keeps no reference to this container.
                if (m_ListeningClients > 0)
                {
                    m_ConfigObject.Events.ObjectChanged -= OnConfigObjectChanged;
                    m_ListeningClients = 0;
                }
                m_ConfigObject = null;
                if (m_Content != null)
                {
                    m_Content.Clear();
                    m_Content = null;
                }
                m_IsDisposed = true;
                if (m_Factory != null)
                {
                    m_Factory.Dispose();
                    // The back reference set in the constructor is cleared after the factory is
                    // disposed.
                    m_Factory.Container = null;

                    m_Factory = null;
                }
            }
        }
        #endregion

        #region IEnumerable implementation
        public IEnumerator<NcmGridItem> GetEnumerator()
        {
            // After Dispose m_Content is null, so enumerating a disposed container throws.
            return m_Content.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Content.GetEnumerator();
        }
        #endregion
    }
}
