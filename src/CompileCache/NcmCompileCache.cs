/*
 * Keeps per-object compile results in one shared cache entry that an ICacheService holds under a
 * fixed key in Engineer scope. The constructor loads the cache service from the working context's
 * DLC manager. CacheData fetches the entry again on every access and creates it when it is absent.
 * TryGetValue and Add read and write a two-level map: core object id, then element type, then
 * optionally a string-keyed sub-element. Dispose empties the entry, unloads the service and drops
 * both references, so later reads and adds return false.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.SystemData;


namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.CompileCache
{    
    public class NcmCompileCache : IDisposable
    {
        /// <summary>
        /// Key of the single cache entry; it is used together with ObjectId.Null, so the entry is
        /// not tied to any one object.
        /// </summary>
        private const String s_NcmCompileCache = "NCM.CacheData";

        private ICacheService m_CacheService;
        public ICacheService CacheService
        {
            get { return m_CacheService; }
        }

        /// <summary>
        /// Kept so Clear can unload the cache service through the same DLC manager that loaded it.
        /// </summary>
        private IWorkingContext m_WorkingContext;

        /// <summary>
        /// Loads the entry again on each access rather than caching it in a field. It returns null
        /// once the service has been dropped by Dispose.
        /// </summary>
        internal NcmCompileCacheData CacheData
        {
            get
            {
                if (m_CacheService == null)
                {
                    return null;
                }

                NcmCompileCacheData ncmCacheObject;
                CacheAccessCode result = m_CacheService.LoadData<NcmCompileCacheData>(ObjectId.Null,
                    CacheScope.Engineer,
                    s_NcmCompileCache, out ncmCacheObject);

                if (result == CacheAccessCode.Success)
                {
                    return ncmCacheObject;
                }

                // The entry is created and saved only when the load reports that it is missing or
                // that no loader exists, and the service also confirms that the key is absent. Any
                // other failure yields null rather than replacing existing data.
                if ((result == CacheAccessCode.ObjectDoesNotExist ||
                    result == CacheAccessCode.NoLoaderAvailable) &&
                    !m_CacheService.Contains(ObjectId.Null, CacheScope.Engineer, s_NcmCompileCache))
                {
                    NcmCompileCacheData cacheObject = new NcmCompileCacheData();
                    m_CacheService.SaveData<NcmCompileCacheData>(ObjectId.Null, 
                        CacheScope.Engineer,
                        s_NcmCompileCache,
                        cacheObject);
                    return cacheObject;
                }
                
                return null;
            }
        }
 
        public NcmCompileCache(IWorkingContext workingContext)
        {
            if (workingContext == null)
            {
                throw new ArgumentNullException("workingContext");
            }
            m_WorkingContext = workingContext;
            // The true argument is passed through unchanged to DlcManager.Load. A service that
            // does not implement ICacheService becomes null and fails the check below.
            m_CacheService = m_WorkingContext.DlcManager.Load("Siemens.Welrator.HwConfiguration.Basics.SystemData.CacheService", true) as ICacheService;
            if (m_CacheService == null)
            {
                throw new InvalidOperationException("Could not load CacheService.");
            }
        }

        public bool TryGetValue<T>(IConfigObject configObject, NcmCacheElementType elementType, out T value,
            String subElement = null)
        {
            // A null configObject is forwarded as a null core object, so the overload below
            // returns false instead of throwing.
            return this.TryGetValue<T>(configObject != null ? configObject.ConfigObject.CoreObject : null, 
                elementType, out value, subElement);
        }

        public bool TryGetValue<T>(ICoreObject coreObject, NcmCacheElementType elementType, out T value, 
            String subElement = null)
        {
            // value stays default(T) on every false return.
            value = default(T);
            if (coreObject == null)
            {
                return false;
            }

            NcmCompileCacheData cacheData = CacheData;
            if (cacheData == null)
            {
                return false;
            }

            ObjectId objectId = coreObject.Id;
            // Both levels must exist. For example, an object with only an entry of another element
            // type still gives false.
            if (!cacheData.Cache.ContainsKey(objectId) || !cacheData.Cache[objectId].ContainsKey(elementType))
            {
                return false;
            }

            if (subElement == null)
            {
                // The cast throws InvalidCastException if the stored value is not a T. A null
                // check is not enough to protect it.
                value = (T)cacheData.Cache[objectId][elementType];
                return true;
            }

            Dictionary<String, Object> dict;
            // A sub-element lookup needs the element slot to hold a Dictionary<String, Object>. A
            // plain value stored there gives false.
            if ((dict = cacheData.Cache[objectId][elementType] as Dictionary<String, Object>) == null)
            {
                return false;
            }

            if (!dict.ContainsKey(subElement))
            {
                return false;
            }

            value = (T)dict[subElement];
            return true;
        }

        public bool Add<T>(IConfigObject configObject, NcmCacheElementType elementType, T value,
            String subElement = null)
        {
            return this.Add<T>(configObject != null ? configObject.ConfigObject.CoreObject : null,
                elementType, value, subElement);
        }

        /// <summary>
        /// Returns true when the value is stored, replacing any existing value at the same slot. It
        /// returns false for a null object, for a missing cache entry, or when a sub-element is
        /// asked for but the slot holds a plain value. For example, Add(obj, t, 5) followed by
        /// Add(obj, t, 7, "x") returns false and leaves 5 in place.
        /// </summary>
        public bool Add<T>(ICoreObject coreObject, NcmCacheElementType elementType, T value, String subElement = null)
        {
            if (coreObject == null)
            {
                return false;
            }

            NcmCompileCacheData cacheData = CacheData;
            if (cacheData == null)
            {
                return false;
            }

            ObjectId objectId = coreObject.Id;

            Dictionary<NcmCacheElementType, Object> dict;
            if (cacheData.Cache.ContainsKey(objectId))
            {
                dict = cacheData.Cache[objectId];
                if (dict.ContainsKey(elementType))
                {
                    if (subElement == null)
                    {
                        // Without a sub-element, the whole slot is overwritten, and this also
                        // replaces a sub-element dictionary stored there earlier.
                        dict[elementType] = value;
                    }
                    else
                    {
                        Dictionary<String, Object> subDict = dict[elementType] as Dictionary<String, Object>;
                        if (subDict == null)
                        {
                            return false;
                        }
                        if(subDict.ContainsKey(subElement))
                        {
                            subDict[subElement] = value;
                        }
                        else
                        {
                            subDict.Add(subElement, value);
                        }
                        
                    }
                }
                else
                {
                    if (subElement == null)
                    {
                        dict.Add(elementType, value);
                    }
                    else
                    {
                        // The first sub-element for a type creates the nested dictionary that
                        // later sub-element adds extend.
                        Dictionary<String, Object> subDict = new Dictionary<string, object>() { { subElement, value } };
                        dict.Add(elementType, subDict);
                    }
                }
            }
            else
            {
                dict = new Dictionary<NcmCacheElementType, Object>();
                if (subElement == null)
                {
                    dict.Add(elementType, value);
                }
                else
                {
                    Dictionary<String, Object> subDict = new Dictionary<string, object>() { { subElement, value } };
                    dict.Add(elementType, subDict);
                }
                

                // The new inner map is attached only after it holds the value, so no object id is
                // ever left with an empty map.
                cacheData.Cache.Add(objectId, dict);
            }

            return true;
        }

        /// <summary>
        /// The cache data is emptied before the service reference is dropped, because CacheData
        /// needs the service in order to find the entry.
        /// </summary>
        private void Clear()
        {
            var cacheData = CacheData;
            if (cacheData != null)
            {
                cacheData.Cache.Clear();
            }

            var dlc = m_CacheService as IDlc;
            // The unload is skipped while the working context is detached or detaching. The
            // references are still cleared in that case.
            if ((dlc != null) && (m_WorkingContext != null) && !m_WorkingContext.IsDetached && !m_WorkingContext.IsDetaching)
            {
                m_WorkingContext?.DlcManager.Unload(dlc);
            }

            m_WorkingContext = null;
            m_CacheService = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Clear();
            }
        }
    }
}
