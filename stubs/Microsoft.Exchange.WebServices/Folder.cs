// Stands in for the Exchange Web Services managed API's folders, views and search results, with
// only what brarenia.ObjectSync's Exchange.cs calls. The wire format is told in ExchangeService.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { Contacts }

    public enum FolderTraversal { Shallow, Deep }

    public enum BasePropertySet { IdOnly }

    public class PropertySet
    {
        /// <summary>
        /// The base property set is ignored in this stub, unlike the EWS API, where it chooses
        /// which properties a load or a search returns.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet)
        {
        }
    }

    public abstract class PagedView
    {
        private readonly int pageSize;
        public int Offset { get; set; }

        protected PagedView(int pageSize, int offset)
        {
            this.pageSize = pageSize;
            Offset = offset;
        }

        internal string Body(string op, string folder)
        {
            return string.Format("op={0}&folder={1}&offset={2}&size={3}", op, Uri.EscapeDataString(folder), Offset, pageSize);
        }
    }

    public class ItemView : PagedView
    {
        public ItemView(int pageSize, int offset) : base(pageSize, offset) { }
    }

    public class FolderView : PagedView
    {
        public FolderTraversal Traversal { get; set; }
        /// <summary>
        /// Set but never read: FindFolders sends no property set. In the EWS API, this property
        /// decides which properties each found folder comes back with.
        /// </summary>
        public PropertySet PropertySet { get; set; }

        public FolderView(int pageSize, int offset) : base(pageSize, offset) { }
    }

    public class FindItemsResults<T>
    {
        public List<T> Items { get; internal set; }
        public bool MoreAvailable { get; internal set; }
    }

    public class FindFoldersResults
    {
        public int TotalCount { get; internal set; }
        public List<Folder> Folders { get; internal set; }
        public bool MoreAvailable { get; internal set; }
    }

    public class Folder
    {
        private readonly ExchangeService service;
        private readonly string id;

        public string DisplayName { get; private set; }
        public int TotalCount { get; private set; }

        internal Folder(ExchangeService service, string id)
        {
            this.service = service;
            this.id = id;
        }

        public void Load()
        {
            var folder = service.Request("op=Load&folder=" + Uri.EscapeDataString(id));
            DisplayName = (string)folder.Attribute("name");
            TotalCount = (int)folder.Attribute("total");
        }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            var page = service.Request(view.Body("FindItems", id));
            return new FindItemsResults<Item>
            {
                Items = page.Elements().Select(e => e.Name == "contact" ? new Contact(e) : new Item(e)).ToList(),
                MoreAvailable = (bool)page.Attribute("more")
            };
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            var page = service.Request(view.Body("FindFolders", id) + "&traversal=" + view.Traversal);
            return new FindFoldersResults
            {
                TotalCount = (int)page.Attribute("total"),
                Folders = page.Elements().Select(e => e.Attribute("class") == null ? new ContactsFolder(service, (string)e.Attribute("id")) : new Folder(service, (string)e.Attribute("id"))).ToList(),
                MoreAvailable = (bool)page.Attribute("more")
            };
        }
    }

    public class ContactsFolder : Folder
    {
        internal ContactsFolder(ExchangeService service, string id) : base(service, id) { }

        public static ContactsFolder Bind(ExchangeService service, WellKnownFolderName name)
        {
            var folder = new ContactsFolder(service, name.ToString());
            folder.Load();
            return folder;
        }
    }
}
