/*
 * Reads contacts from an Exchange mailbox through the EWS managed API and turns each one into an
 * XdvObject whose named properties hold the contact's fields. Settings come from the property
 * setters, the constructors, or a connection string parsed by ExtractUserData. They are kept in
 * private fields until LogOn copies them onto the shared ExchangeService as credentials and an
 * endpoint, which is either a fixed URL or one found by autodiscover.
 * FindAllContactsAndContactGroups then walks the default Contacts folder and, when sub-folders are
 * included, every folder below it, reading items page by page. Only Contact items are converted,
 * and a failure while reading a folder is logged while the sync goes on with what was collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace brarenia.ObjectSync
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.Exchange.WebServices.Autodiscover;
    using Microsoft.Exchange.WebServices.Data;
    using brarenia.dv;

    using log4net;
    using System.Text.RegularExpressions;




    public class Exchange
    {
        /// <summary>
        /// One logger, shared by every instance and named after this class.
        /// </summary>
        public static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When false, GetAllContactsFolders returns only the default Contacts folder.
        /// </summary>
        private bool _includeSubFolders = true;
        /// <summary>
        /// Item page size for FindItems, and also the step by which the view offset advances, so a
        /// value of 200 reads offsets 0, 200, 400 and so on.
        /// </summary>
        private int _contactPageSize = 200;
        private string _username = "";
        private string _password = "";
        private string _mailAddress = "";
        /// <summary>
        /// When true, LogOn uses the default credentials of the running process instead of
        /// _username and _password.
        /// </summary>
        private bool _trustedConnection = false;
        /// <summary>
        /// Holds the full EWS endpoint; an empty value makes LogOn fall back to autodiscover.
        /// </summary>
        private string _exchangeUrl = "";

        /// <summary>
        /// Created once per instance in the constructor and reused by all calls; it gets
        /// credentials and a URL only when LogOn runs.
        /// </summary>
        private ExchangeService service;

        /// <summary>
        /// Include sub-folder
        /// </summary>
        public bool IncludeSubFolders
        {
            set { _includeSubFolders = value; }
        }
        /// <summary>
        /// Amount of contacts per batch that should be set
        /// </summary>
        public int ContactsPerBatch
        {
            set { _contactPageSize = value; }
        }
        /// <summary>
        /// Username 
        /// </summary>
        public string Username
        {
            set { _username = value; }
        }
        /// <summary>
        /// Password
        /// </summary>
        public string Passwort
        {
            set { _password = value; }
        }
        /// <summary>
        /// MailAdress
        /// </summary>
        public string MailAddress
        {
            set { _mailAddress = value; }
        }
        /// <summary>
        /// Use current user 
        /// </summary>
        public bool UseCurrentUser
        {
            set { _trustedConnection = value; }
        }
        /// <summary>
        /// Exchange url
        /// </summary>
        public string ExchangeUrl
        {
            // The setter appends the EWS path, so callers pass only the server base address.
            set { _exchangeUrl = value+"/EWS/Exchange.asmx"; }
        }

        public Exchange()
        {
            service = new ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2013);

            // This runs before any chained constructor assigns _username, so it copies the initial
            // empty value; LogOn repeats the fallback after the credentials are known.
            if (string.IsNullOrEmpty(_mailAddress))
            {
                log.Debug("Use username for mailaddress.");
                _mailAddress = _username;
            }
        }

        /// <summary>
        /// Defaults come from the parameterless constructor first, then any keys found in the
        /// connection string override them.
        /// </summary>
        public Exchange(string connectionString) : this()
        {
            ExtractUserData(connectionString);
        }


        /// <summary>
        /// With useCurrentUser true, LogOn ignores the given username and password and uses the
        /// process identity.
        /// </summary>
        public Exchange(string username,string password,bool useCurrentUser=false):this() 
        {
            _username = username;
            _password = password;
            _trustedConnection = useCurrentUser;
        }


        /// <summary>
        /// Logon to exchange
        /// </summary>
        internal void LogOn()
        {
            // Has to run before FindAllContactsAndContactGroups, which relies on the credentials
            // and endpoint set here; with a trusted connection the username and password are not
            // sent.
            if (_trustedConnection)
                service.UseDefaultCredentials = true;
            else
                service.Credentials = new WebCredentials(_username, _password);

            if (string.IsNullOrEmpty(_mailAddress))
                _mailAddress = _username;

            // With no configured URL, autodiscover looks up the endpoint from the mail address,
            // and each redirection it meets is followed only if RedirectionUrlValidationCallback
            // returns true.
            if (string.IsNullOrEmpty(_exchangeUrl))
                service.AutodiscoverUrl(this._mailAddress, RedirectionUrlValidationCallback);
            else
                service.Url = new Uri(_exchangeUrl);

            log.InfoFormat("Open connection to {0} with user {1}", _exchangeUrl, _username);
        }

        /// <summary>
        /// Validate url for autoDiscoverUrl
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            Uri redirectionUri = new Uri(redirectionUrl);
            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Get all contacts from all subfolders
        /// </summary>
        internal List<XdvObject> FindAllContactsAndContactGroups()
        {
            const int offset = 0;
            
            List<XdvObject> result = new List<XdvObject>();
            bool moreItems = true;

            // One view is shared by all folders; its offset is reset to zero after each folder, so
            // every folder is read from its first item.
            ItemView view = new ItemView(_contactPageSize, offset);
            log.Info("Start reading contacts");
            // Each folder is paged on its own: the inner loop runs until the server reports no
            // more items or a call fails.
            foreach (ContactsFolder contactFolder in GetAllContactsFolders(service))
            {
                log.DebugFormat("Folder named {0} has {1} contacts or contact groups.", contactFolder.DisplayName, contactFolder.TotalCount.ToString());

                while (moreItems)
                {
                    try
                    {
                        // The page number is derived from the offset, e.g. offset 400 with a page
                        // size of 200 logs page 2.
                        log.DebugFormat("Start working on page {0}", (view.Offset / _contactPageSize));

                        FindItemsResults<Item> contactItems = contactFolder.FindItems(view);
             
                        foreach (Item item in contactItems.Items)
                        {
                            // Returns null for anything that is not a Contact, such as a contact
                            // group, so those items are left out of the result.
                            XdvObject xdv = ContactOrContactGroupHelper(item);
                            if (xdv != null)
                                result.Add(xdv);
                        }

                        // MoreAvailable alone ends the loop; the TotalCount logged above plays no
                        // part in paging.
                        if (!contactItems.MoreAvailable)
                        {
                            moreItems = false;
                            log.Debug("No more contacts or contact groups");
                        }
                        else
                            view.Offset += _contactPageSize;
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat(ex.Message);
                        // The rest of this folder is skipped; the next folder is read.
                        moreItems = false;
                    }
                } //while
                // Resetting both the offset and the flag lets the next folder run its own loop;
                // without it later folders would be skipped or start at a wrong offset.
                view.Offset = 0;
                moreItems = true;
            } //contactFolder

            log.Info("End reading contacts");

            return result;
        }

        /// <summary>
        /// Get all contacts folders
        /// </summary>
        private Collection<Folder> GetAllContactsFolders(ExchangeService service)
        {
            #region
            // Collection to return.
            Collection<Folder> contactsFolders = new Collection<Folder>();

            // Pointer to the current Contacts folder.  
            ContactsFolder currentContactsFolder;

            // Get the default Contacts folder and add it to the collection of Contacts folders.
            currentContactsFolder = ContactsFolder.Bind(service, WellKnownFolderName.Contacts);

            // The default folder comes first in the returned collection, even when no sub-folders
            // are searched.
            contactsFolders.Add(currentContactsFolder);
            log.Debug("Added the default Contacts folder to the collection of contact folders.");

            // We need a folder view and a property set to find our contacts folders.  
            int offset = 0;  // Start at zero.
            // Starting the loop flag from _includeSubFolders skips the folder search entirely when
            // sub-folders are off.
            bool moreItems = _includeSubFolders;  // Used to control WHILE loop.
            FolderView viewFolders = new FolderView(100, offset);  // Control paging.
            viewFolders.Traversal = FolderTraversal.Deep;  // Required for multiple subfolders.
            viewFolders.PropertySet = new PropertySet(BasePropertySet.IdOnly);  // Return only the IDs. This is more efficient.


            while (moreItems)
            {
                try
                {
                    // The deep search starts at the default Contacts folder, so only folders
                    // beneath it are found.
                    FindFoldersResults findFolderResults = currentContactsFolder.FindFolders(viewFolders);

                    if (viewFolders.Offset == 0)
                    {
                        log.DebugFormat("Found {0} child folders of the default Contacts folder.", findFolderResults.TotalCount);
                    }

                    foreach (Folder folder in findFolderResults.Folders)
                    {
                        // Since the base FolderView object only returns IDs, we must
                        // call Load to get a display name of each folder.
                        ContactsFolder childContactsFolder = (ContactsFolder)folder;

                        // Costs one extra server call per folder; if a found folder is not a
                        // ContactsFolder the cast above throws, and the catch below ends the
                        // search.
                        childContactsFolder.Load();

                        log.DebugFormat("Loaded a folder named {0} and added it to the collection of contact folders.", childContactsFolder.DisplayName);
                        contactsFolders.Add(childContactsFolder);
                    }

                    if (!findFolderResults.MoreAvailable)
                    {
                        moreItems = false;
                    }
                    else
                    {
                        // Advances by the same 100 used as the view's page size; both numbers have
                        // to change together.
                        viewFolders.Offset += 100;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    // The folders found so far are returned.
                    moreItems = false;
                }

            } //more items

            return contactsFolders;
            #endregion Folder
        }

        /// <summary>
        /// Only Contact items are converted; every other item type yields null.
        /// </summary>
        private brarenia.dv.XdvObject ContactOrContactGroupHelper(Item item)
        {
            if (item is Contact)
            {
                return CreateContactObject(item);
            }
            else
                return null;
        }

        /// <summary>
        /// Get detail for each contact
        /// </summary>
        protected internal XdvObject CreateContactObject(Item item)
        {
            XdvObject result = new XdvObject();
           
            Contact contact = item as Contact;

            // UniqueId is set before the try, so every returned object carries the item id even
            // when reading later fields fails.
            result.SetPropertyValue<string>("UniqueId", contact.Id.UniqueId);
      
            // Each text field gets an empty string when the contact has no value, so consumers
            // find the same property names on every object; an exception here stops the remaining
            // fields, and the partly filled object is still returned after logging.
            try
            {
               
                if (contact.DisplayName != null)
                {
                    result.SetPropertyValue<string>("DisplayName", contact.DisplayName);
                }
                else
                    result.SetPropertyValue<string>("DisplayName", "");

                if (contact.CompanyName != null)
                {
                    result.SetPropertyValue<string>("CompanyName", contact.CompanyName);
                   
                }
                else
                    result.SetPropertyValue<string>("CompanyName", "");

                if (contact.Department != null)
                {
                    result.SetPropertyValue<string>("Department", contact.Department);
                }
                else
                    result.SetPropertyValue<string>("Department", "");

                if (contact.EmailAddresses != null)
                {
                    EmailAddressDictionary emailAddresses = contact.EmailAddresses;

                    EmailAddress emailAddress;

                    // Only the first three address slots are read; each missing slot becomes an
                    // empty string.
                    if (emailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out emailAddress))
                        result.SetPropertyValue<string>("EmailAddresse1", emailAddress.Address);
                    else
                        result.SetPropertyValue<string>("EmailAddresse1", "");

                    if (emailAddresses.TryGetValue(EmailAddressKey.EmailAddress2, out emailAddress))
                        result.SetPropertyValue<string>("EmailAddresse2", emailAddress.Address);
                    else
                        result.SetPropertyValue<string>("EmailAddresse2", "");

                    if (emailAddresses.TryGetValue(EmailAddressKey.EmailAddress3, out emailAddress))
                        result.SetPropertyValue<string>("EmailAddresse3", emailAddress.Address);
                    else
                        result.SetPropertyValue<string>("EmailAddresse3", "");
                }
                else
                {
                    result.SetPropertyValue<string>("EmailAddresse1", "");
                    result.SetPropertyValue<string>("EmailAddresse2", "");
                    result.SetPropertyValue<string>("EmailAddresse3", "");
                }
           
                if (contact.GivenName != null)
                {
                    result.SetPropertyValue<string>("GivenName", contact.GivenName);
                }
                else
                    result.SetPropertyValue<string>("GivenName", "");
              
                if (contact.PhoneNumbers != null)
                {
                    PhoneNumberDictionary phoneNumbers = contact.PhoneNumbers;

                    string phoneNumber = "";
                    string value;

                    // Later matches overwrite earlier ones, so business phone wins over primary
                    // phone, which wins over company main phone; a contact with both a company
                    // main and a business number gets the business number.
                    if (phoneNumbers.TryGetValue(PhoneNumberKey.CompanyMainPhone, out value))
                        phoneNumber = value;
                    if (phoneNumbers.TryGetValue(PhoneNumberKey.PrimaryPhone, out value))
                        phoneNumber = value;
                    if (phoneNumbers.TryGetValue(PhoneNumberKey.BusinessPhone, out value))
                        phoneNumber = value;

                    result.SetPropertyValue<string>("Telephone", phoneNumber);

                    phoneNumber = "";

                    // Same overwrite order for faxes: business fax wins over home fax, which wins
                    // over other fax.
                    if (phoneNumbers.TryGetValue(PhoneNumberKey.OtherFax, out value))
                        phoneNumber = value;
                    if (phoneNumbers.TryGetValue(PhoneNumberKey.HomeFax, out value))
                        phoneNumber = value;
                    if (phoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out value))
                        phoneNumber = value;

                    result.SetPropertyValue<string>("Fax", phoneNumber);
                }
                else
                {
                    result.SetPropertyValue<string>("Telephone", "");
                    result.SetPropertyValue<string>("Fax", "");
                }
                
                if (contact.Surname != null)
                {
                    result.SetPropertyValue<string>("Surname", contact.Surname);
                }
                else
                    result.SetPropertyValue<string>("Surname", "");

                // This inner catch discards any error while reading the postal index, so on that
                // path Address may stay unset while the other fields keep their values.
                try
                {
                    if (contact.PostalAddressIndex.HasValue)
                    {
                        var pi = contact.PostalAddressIndex;
                        if (pi != null)
                        {
                            // Address holds the PhysicalAddressIndex enum value, not a string,
                            // unlike the empty-string fallbacks.
                            result.SetPropertyValue<PhysicalAddressIndex>("Address", pi.Value);
                        }
                        else
                            result.SetPropertyValue<string>("Address", "");
                    }
                    else
                        result.SetPropertyValue<string>("Address", "");
                }
                catch (Exception) { }

            
                
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error on get contact data for id ." + contact.Id.UniqueId + Environment.NewLine + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Extracting the user credential form connectionstring
        /// </summary>
        protected internal void ExtractUserData(string ConnectionString)
        {
            //Trusted connection
            string pattern_trusted = "trusted_connection:true";
            // Matching is case-insensitive and accepts either a colon or an equals sign for the
            // trusted flag; this method only ever sets the flag to true, never clears it.
            Regex regex = new Regex(pattern_trusted, RegexOptions.IgnoreCase);
            MatchCollection matchCollection = regex.Matches(ConnectionString);

            if (matchCollection.Count > 0)
            {
                _trustedConnection = true;
            }
            else
            {
                pattern_trusted = "trusted_connection=true";
                regex = new Regex(pattern_trusted, RegexOptions.IgnoreCase);
                matchCollection = regex.Matches(ConnectionString);

                if (matchCollection.Count > 0)
                {
                    _trustedConnection = true;
                }
            }



            //Url
            string pattern_Url = "server:[a-zA-Z0-9\\.-/-:]*";
            // Only the first match is used; its prefix is stripped and the rest goes through the
            // ExchangeUrl setter, so the stored value ends with the EWS path.
            regex = new Regex(pattern_Url, RegexOptions.IgnoreCase);
            matchCollection = regex.Matches(ConnectionString);

            // A key that is absent leaves the field's previous value unchanged; the same holds for
            // username and password below.
            if (matchCollection.Count > 0)
            {
                string exchangeUrlString = Regex.Replace(matchCollection[0].Value, "server:", string.Empty, RegexOptions.IgnoreCase);
                ExchangeUrl = exchangeUrlString.Replace(" ", string.Empty);

            }


            //Username
            string pattern_username = "username:[a-zA-Z0-9\\.@_\\\\-]*";
            regex = new Regex(pattern_username, RegexOptions.IgnoreCase);
            matchCollection = regex.Matches(ConnectionString);

            if (matchCollection.Count > 0)
            {
                _username = Regex.Replace(matchCollection[0].Value, "username:", string.Empty, RegexOptions.IgnoreCase);
                _username = _username.Replace(" ", string.Empty);
            }

            //Password
            string pattern_pass = "password:.*";
            // The password pattern takes everything to the end of the line, so the password has to
            // be the last key; password:ab c;x yields abc;x once spaces are removed.
            regex = new Regex(pattern_pass, RegexOptions.IgnoreCase);
            matchCollection = regex.Matches(ConnectionString);

            if (matchCollection.Count > 0)
            {
                _password = Regex.Replace(matchCollection[0].Value, "password:", string.Empty, RegexOptions.IgnoreCase);
                _password = _password.Replace(" ", string.Empty);
            }

        }

        /// <summary>
        /// Runs the same parsing on this instance and then reports the resulting fields; server is
        /// the full endpoint with the EWS path, or empty when no server key was found and none was
        /// set before.
        /// </summary>
        internal void ExtractUserData(string ConnectionString,out string server,out string password,out string username,out bool trusted)
        {
            
            ExtractUserData(ConnectionString);

            server = this._exchangeUrl;
            username = this._username;
            password = this._password;
            trusted = this._trustedConnection;
        }


    }
}
