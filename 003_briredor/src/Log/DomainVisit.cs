/*
 * Defines a log record for a visited domain: it keeps the user ID and domain, and the base
 * constructor attaches the machine details and sets Action to "DomainVisit", since an empty suffix
 * is passed.
 */
using briredor.Tools;
using briredor.Log;

namespace briredor.Log
{
    public sealed class DomainVisitAction
    {
        public string Value { get; private set; }
        public DomainVisitAction(string value)
        {
            Value = value;
        }

        public readonly static DomainVisitAction DomainVisit = new DomainVisitAction("domainvisit");
    }

    /// <summary>
    /// 域名访问情况
    /// </summary>
    public class DomainVisit : NetLog.Base
    {
        public string Domain
        {
            get;
            protected set;
        }

        public DomainVisit(DomainVisitAction action, string UID, string domain)
            : base(UID, "", true)
        {
            this.Domain = domain;
        }
    }
}
