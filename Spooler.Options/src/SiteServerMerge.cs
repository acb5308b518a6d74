/*
 * Collects site servers into a list in which each incoming server either replaces an existing
 * entry or is appended. Add first looks for a stored server with an equal Alias, then for one with
 * the same host, scheme and three ports, and swaps the first match in place. If neither is found,
 * the server goes to the end. Feeding several lists in order therefore lets later entries override
 * earlier ones while the first-seen order is kept. The remaining ICollection members pass straight
 * through to the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Spooler.Options
{
    public class SiteServerMerge : ICollection<SiteServer>
    {
        private readonly List<SiteServer> mergedSiteServers = new List<SiteServer>();

        public void Add(SiteServer newSiteServer)
        {
            // Null entries are skipped silently, so a sequence containing nulls can be merged.
            if (newSiteServer == null)
            {
                return;
            }

            // An alias match wins over a connection match. If server X has the new alias and
            // server Y has its connection parameters, X is replaced and Y stays.
            if (IsMergedSiteServerWithTheSameAliasAs(newSiteServer))
            {
                ReplaceSiteServerWithTheSameAliasAs(newSiteServer);
            }
            else if (IsMergedSiteServerWithTheSameConnectionParametersAs(newSiteServer))
            {
                ReplaceSiteServerWithTheSameConnectionParametersAs(newSiteServer);
            }
            else
            {
                AddSiteServer(newSiteServer);
            }
        }

        public IEnumerator<SiteServer> GetEnumerator()
        {
            return mergedSiteServers.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)mergedSiteServers).GetEnumerator();
        }

        public void Clear()
        {
            mergedSiteServers.Clear();
        }

        /// <summary>
        /// Contains and Remove use the list's default equality for SiteServer, not the alias or
        /// connection-parameter rules used by Add.
        /// </summary>
        public bool Contains(SiteServer item)
        {
            return mergedSiteServers.Contains(item);
        }

        public void CopyTo(SiteServer[] array, int arrayIndex)
        {
            mergedSiteServers.CopyTo(array, arrayIndex);
        }

        public bool Remove(SiteServer item)
        {
            return mergedSiteServers.Remove(item);
        }

        public int Count => mergedSiteServers.Count;
        /// <summary>
        /// A List viewed as ICollection reports false, so the collection accepts Add and Remove.
        /// </summary>
        public bool IsReadOnly => ((ICollection<SiteServer>)mergedSiteServers).IsReadOnly;

        /// <summary>
        /// Merges in enumeration order. For example, [A, B] followed by a B' that shares B's alias
        /// gives [A, B'].
        /// </summary>
        public void Add(IEnumerable<SiteServer> siteServers)
        {
            foreach (var siteServer in siteServers)
            {
                Add(siteServer);
            }
        }

        private bool IsMergedSiteServerWithTheSameAliasAs(SiteServer newSiteServer)
        {
            return GetSiteServerWithTheSameAliasAs(newSiteServer) != null;
        }

        private SiteServer GetSiteServerWithTheSameAliasAs(SiteServer newSiteServer)
        {
            return mergedSiteServers.FirstOrDefault(server => server.Alias.Equals(newSiteServer.Alias));
        }

        private void ReplaceSiteServerWithTheSameAliasAs(SiteServer newSiteServer)
        {
            var siteServerWithTheSameAliasAs = GetSiteServerWithTheSameAliasAs(newSiteServer);
            ReplaceSiteServer(siteServerWithTheSameAliasAs, newSiteServer);
        }

        private void ReplaceSiteServer(SiteServer mergedSiteServer, SiteServer newSiteServer)
        {
            // The index is taken before removal so the new server lands in the old slot: replacing
            // B in [A, B, C] yields [A, B', C].
            var index = mergedSiteServers.IndexOf(mergedSiteServer);
            mergedSiteServers.Remove(mergedSiteServer);
            mergedSiteServers.Insert(index, newSiteServer);
        }

        private bool IsMergedSiteServerWithTheSameConnectionParametersAs(SiteServer newSiteServer)
        {
            return GetSiteServerWithTheSameConnectionParametersAs(newSiteServer) != null;
        }

        private SiteServer GetSiteServerWithTheSameConnectionParametersAs(SiteServer newSiteServer)
        {
            return mergedSiteServers.FirstOrDefault(server => EqualSiteServerConnectionParameters(server, newSiteServer));
        }

        private static bool EqualSiteServerConnectionParameters(SiteServer server1, SiteServer server2)
        {
            // Alias is not compared here, and all five values must match. The same host on a
            // different port therefore counts as a separate server.
            return server1.Host == server2.Host &&
                   server1.Scheme == server2.Scheme &&
                   server1.JobServicePort == server2.JobServicePort &&
                   server1.ServerSpoolerPort == server2.ServerSpoolerPort &&
                   server1.JobServiceCommandsPort == server2.JobServiceCommandsPort;
        }

        private void ReplaceSiteServerWithTheSameConnectionParametersAs(SiteServer newSiteServer)
        {
            var siteServerWithTheSameConnectionParametersAs = GetSiteServerWithTheSameConnectionParametersAs(newSiteServer);
            ReplaceSiteServer(siteServerWithTheSameConnectionParametersAs, newSiteServer);
        }

        private void AddSiteServer(SiteServer siteServer)
        {
            mergedSiteServers.Add(siteServer);
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }
    }
}
