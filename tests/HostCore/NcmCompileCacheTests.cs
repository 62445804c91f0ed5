/*
 * Tests NcmCompileCache, which stores values per core object and NcmCacheElementType, optionally
 * under a string sub-key, in storage shared through the WorkingContext. Because that storage is
 * shared, a second cache on the same context sees the first cache's entries. The tests also cover
 * lookups that miss, and a plain value that blocks sub-keys for the same element. They check
 * loading the serializer by the name the cache data gives, and clearing NcmCompileCacheData.
 * Finally, they check what Dispose does to the shared cache service, including in a detached
 * context.
 */
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.SystemData;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.CompileCache;
using Xunit;

namespace Ncm.Utilities.Tests.HostCore
{
    public class NcmCompileCacheTests
    {
        private readonly WorkingContext m_Context = new WorkingContext();
        /// <summary>
        /// A second module that never gets entries shows that lookups are kept per object.
        /// </summary>
        private readonly IConfigObject m_Module;
        private readonly ICoreObject m_OtherModule;

        public NcmCompileCacheTests()
        {
            CoreContext project = CorePersistence.CreateProject(m_Context, "P");
            m_Module = project.CreateObject("Module", "", "CP 1", project.EnvironmentRootObject, RelationId.Children);
            m_OtherModule = project.CreateObject("Module", "", "CP 2", project.EnvironmentRootObject, RelationId.Children).CoreObject;
        }

        [Fact]
        public void J8_ValuesAreKeptPerObjectAndSubElementAndSharedInTheContext()
        {
            using (var cache = new NcmCompileCache(m_Context))
            {
                // Add takes either the config object or its core object; the overload with a
                // sub-key stores the value under that string.
                Assert.True(cache.Add(m_Module, NcmCacheElementType.FirewallRules, "rules"));
                // The values 1 and 2 go under the sub-keys "ca" and "device" of the same element.
                Assert.True(cache.Add(m_Module.CoreObject, NcmCacheElementType.Certificates, 1, "ca"));
                Assert.True(cache.Add(m_Module.CoreObject, NcmCacheElementType.Certificates, 2, "device"));

                // Created while the first cache is still undisposed, so it reads the same shared
                // entries.
                using (var second = new NcmCompileCache(m_Context))
                {
                    Assert.True(second.TryGetValue(m_Module, NcmCacheElementType.FirewallRules, out string rules));
                    Assert.Equal("rules", rules);
                    Assert.True(second.TryGetValue(m_Module.CoreObject, NcmCacheElementType.Certificates, out int device, "device"));
                    Assert.Equal(2, device);
                    // Without a sub-key, asking for a Dictionary<string, object> gives all
                    // sub-entries of the element, here the two certificates.
                    Assert.True(second.TryGetValue(m_Module.CoreObject, NcmCacheElementType.Certificates, out Dictionary<string, object> all));
                    Assert.Equal(2, all.Count);
                }
            }
        }

        [Fact]
        public void J8_MissesAndAPlainValueBlockingASubElement()
        {
            using (var cache = new NcmCompileCache(m_Context))
            {
                // A plain value under Users, stored without a sub-key.
                cache.Add(m_Module, NcmCacheElementType.Users, "plain");

                // Because the plain value already fills Users, both adding and reading with a
                // sub-key are expected to fail.
                Assert.False(cache.Add(m_Module, NcmCacheElementType.Users, "sub", "admin"));
                Assert.False(cache.TryGetValue(m_Module, NcmCacheElementType.Users, out string sub, "admin"));
                Assert.False(cache.TryGetValue(m_Module, NcmCacheElementType.VpnConnections, out string other));
                Assert.False(cache.TryGetValue(m_OtherModule, NcmCacheElementType.Users, out string elsewhere));
                // A null core object makes Add return false rather than throw.
                Assert.False(cache.Add((ICoreObject)null, NcmCacheElementType.Users, "x"));
            }
        }

        [Fact]
        public void J8_TheSerializerIsFoundUnderTheNameTheCacheDataGives()
        {
            // SerializerDlc holds a class name, and the DlcManager is expected to load, under
            // exactly that name, an ICacheObjectSerializer bound to this context.
            string name = new NcmCompileCacheData().SerializerDlc;

            object serializer = m_Context.DlcManager.Load(name);

            Assert.IsAssignableFrom<ICacheObjectSerializer>(serializer);
            Assert.Same(m_Context, ((IDlc)serializer).WorkingContext);
            Assert.Equal(name, serializer.GetType().FullName);
        }

        [Fact]
        public void J8_DisposedCacheDataDropsItsEntries()
        {
            var data = new NcmCompileCacheData();
            // Cache is keyed by core object id, and each id maps to a dictionary per element type.
            data.Cache.Add(m_Module.CoreObject.Id, new Dictionary<NcmCacheElementType, object>());

            data.Dispose();

            // Dispose is expected to set Cache to null, not just empty it.
            Assert.Null(data.Cache);
        }

        [Fact]
        public void J8_AfterDisposeLookupsFailAndTheSharedCacheIsEmpty()
        {
            var cache = new NcmCompileCache(m_Context);
            cache.Add(m_Module, NcmCacheElementType.FirewallRules, "rules");
            // The service is taken before Dispose so that its state afterwards can be checked.
            var service = (IDlc)cache.CacheService;

            cache.Dispose();

            Assert.False(cache.TryGetValue(m_Module, NcmCacheElementType.FirewallRules, out string rules));
            Assert.False(cache.Add(m_Module, NcmCacheElementType.FirewallRules, "again"));
            // After Dispose, the service is unbound from the context and a new cache on the same
            // context starts empty, so the shared entries do not outlive the dispose.
            Assert.Null(service.WorkingContext);
            using (var next = new NcmCompileCache(m_Context))
            {
                Assert.False(next.TryGetValue(m_Module, NcmCacheElementType.FirewallRules, out rules));
            }
        }

        [Fact]
        public void J8_DisposeInADetachedContextLeavesTheCacheServiceToTheContext()
        {
            var cache = new NcmCompileCache(m_Context);
            var service = (IDlc)cache.CacheService;
            // The context is detached before Dispose, and the expected end is the same: the
            // service is unbound and the cache drops its reference.
            m_Context.Detach();

            cache.Dispose();

            Assert.Null(service.WorkingContext);
            Assert.Null(cache.CacheService);
        }
    }
}
