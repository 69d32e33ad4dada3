/*
 * Bodies for the client's POST calls: a package tree and a document list to save, each with the
 * acting user's name, and a quote to submit, whose QuoteID also forms the request path.
 */
using System.Collections.Generic;
using SOLVOFEN.Client.API.Contracts;

namespace SOLVOFEN.Client.API.Requests
{
    public class SavePackageFilesRequest
    {
        public string UserName { get; set; }
        public TreeNode[] Packages { get; set; }
    }

    public class SaveDocumentsRequest
    {
        public string UserName { get; set; }
        public List<Document> Documents { get; set; }
    }

    public class SubmitQuoteRequest
    {
        public long QuoteID { get; set; }
        public string UserName { get; set; }
    }
}
