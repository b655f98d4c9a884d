using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Practices.Unity.InterceptionExtension;
using Obnevio.RepositoryAccess;

namespace BPPDFImporter83
{
    /// <summary>
    /// Unity interception behavior that stands in for a DocumentInfo proxy. It hands out one page
    /// interceptor per page number, keeps them, and counts them as the document's pages.
    /// </summary>
    public class DocumentInterceptionBehavior : IInterceptionBehavior
    {
        private const string PageCountProp = "get_PageCount";
        private const string GetPageInfoMethod = "GetPageInfo";

        private readonly string documentId;
        private readonly PdfPageImportDelegate importDelegate;
        private readonly IntPtr delegateContext;
        private readonly Dictionary<int, PageInfo> pages = new Dictionary<int, PageInfo>();

        public DocumentInterceptionBehavior(string documentId, PdfPageImportDelegate importDelegate, IntPtr delegateContext)
        {
            this.documentId = documentId;
            this.importDelegate = importDelegate;
            this.delegateContext = delegateContext;
        }

        public bool WillExecute
        {
            get { return true; }
        }

        public IEnumerable<Type> GetRequiredInterfaces()
        {
            return Type.EmptyTypes;
        }

        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            MyLogger.Log("Document: " + input.MethodBase.Name);
            switch (input.MethodBase.Name)
            {
                case PageCountProp:
                    return input.CreateMethodReturn(pages.Count);
                case GetPageInfoMethod:
                    return input.CreateMethodReturn(GetPageInfo((int)input.Arguments[0]));
                default:
                    return input.CreateMethodReturn(null);
            }
        }

        private PageInfo GetPageInfo(int pageNumber)
        {
            PageInfo page;
            if (!pages.TryGetValue(pageNumber, out page))
            {
                page = PageInterceptionBehavior.CreatePageInterceptor(documentId, pageNumber, importDelegate, delegateContext);
                pages.Add(pageNumber, page);
            }
            return page;
        }

        /// <summary>
        /// Wraps a placeholder DocumentInfo in a transparent proxy under a fresh document id, which
        /// names the temp files of this import.
        /// </summary>
        internal static DocumentInfo GetInterceptor(PdfPageImportDelegate importDelegate, IntPtr delegateContext, out string documentId)
        {
            documentId = Guid.NewGuid().ToString("N");
            Type type = typeof(DocumentInfo);
            DocumentInfo document = (DocumentInfo)type.Assembly.CreateInstance(type.FullName, false, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { null }, null, null);
            IInterceptionBehavior[] behaviors = new IInterceptionBehavior[] { new DocumentInterceptionBehavior(documentId, importDelegate, delegateContext) };
            return Intercept.ThroughProxy<DocumentInfo>(document, new TransparentProxyInterceptor(), behaviors);
        }
    }
}
