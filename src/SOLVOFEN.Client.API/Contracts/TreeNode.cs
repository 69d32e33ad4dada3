/*
 * A node of a quote's package tree, read by GetPackages and sent back in SavePackageFilesRequest;
 * Children starts as an empty list, so a node built in code can take children without a null
 * check.
 */
using System.Collections.Generic;

namespace SOLVOFEN.Client.API.Contracts
{
    public class TreeNode
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
        public TreeContentType ContentType { get; set; }
        public string Status { get; set; }
        public List<TreeNode> Children { get; set; } = new List<TreeNode>();
    }

    public enum TreeContentType
    {
        Folder,
        File,
        Block,
        BlockContainer,
        FolderBase,
        Other
    }
}
