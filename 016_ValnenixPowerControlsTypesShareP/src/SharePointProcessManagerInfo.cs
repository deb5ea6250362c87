/*
 * Collects the statistics of one copy run from three event-style handlers. OnProcessBegin stores
 * the expected total for each object type from the args' Counts. OnProcessUpdate counts starts on
 * CopyBegin, counts successes on CopyCompletedSuccessfully, and sends every other status to
 * AddProcessFailure, which tallies it per object type and status. OnProcessCompleted records the
 * error, the cancel flag and the user state. Clear resets everything and is run by the
 * constructor, so reusing an instance for another run needs a Clear call first. Items are split
 * into current versions and revisions, while hidden items are not.
 */
using System;
using System.Collections.Generic;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Summary description for SharePointProcessManagerInfo.
    /// </summary>
    public class SharePointProcessManagerInfo
    {   
        /// <summary>
        /// Expected totals, copied from OnProcessBegin's Counts; there is no expected total for
        /// revisions, only a copied count.
        /// </summary>
        private int initialNumberOfDataStores;
        private int initialNumberOfSites;
        private int initialNumberOfLists;
        private int initialNumberOfHiddenLists;
        private int initialNumberOfFolders;
        private int initialNumberOfHiddenFolders;
        private int initialNumberOfItems;
        private int initialNumberOfHiddenItems;
        
        /// <summary>
        /// Each counter goes up once per CopyCompletedSuccessfully update for its object type.
        /// </summary>
        private int copiedNumberOfDataStores;
        private int copiedNumberOfSites;
        private int copiedNumberOfLists;
        private int copiedNumberOfHiddenLists;
        private int copiedNumberOfFolders;
        private int copiedNumberOfHiddenFolders;
        private int copiedNumberOfItems;
        private int copiedNumberOfHiddenItems;
        /// <summary>
        /// Counts successful copies of Item updates whose IsCurrentVersion is false, kept apart
        /// from copiedNumberOfItems.
        /// </summary>
        private int copiedNumberOfRevisions;
       
        /// <summary>
        /// Failure tallies keyed by status; a status gets an entry only on its first failure, so a
        /// missing key means zero for that status.
        /// </summary>
        private Dictionary<SharePointProcessStatus, int> dataStoreFailures = new Dictionary<SharePointProcessStatus,int>();
        private Dictionary<SharePointProcessStatus, int> siteFailures = new Dictionary<SharePointProcessStatus,int>();
        private Dictionary<SharePointProcessStatus, int> listFailures = new Dictionary<SharePointProcessStatus, int>();
        private Dictionary<SharePointProcessStatus, int> hiddenListFailures = new Dictionary<SharePointProcessStatus, int>();
        private Dictionary<SharePointProcessStatus, int> folderFailures = new Dictionary<SharePointProcessStatus, int>();
        private Dictionary<SharePointProcessStatus, int> hiddenFolderFailures = new Dictionary<SharePointProcessStatus, int>();
        private Dictionary<SharePointProcessStatus, int> itemFailures = new Dictionary<SharePointProcessStatus, int>();
        private Dictionary<SharePointProcessStatus, int> hiddenItemFailures = new Dictionary<SharePointProcessStatus, int>();

        /// <summary>
        /// Constructor
        /// </summary>
        public SharePointProcessManagerInfo()
        {
            // Field initializers have already created the dictionaries before this body runs, so
            // Clear can empty them without checking for null.
            this.Clear();
        }

        /// <summary>
        /// Reset the values to initial settings.
        /// </summary>
        public void Clear()
        {
            this.initialNumberOfDataStores = 0;
            this.initialNumberOfSites = 0;
            this.initialNumberOfLists = 0;
            this.initialNumberOfHiddenLists = 0;
            this.initialNumberOfFolders = 0;
            this.initialNumberOfHiddenFolders = 0;
            this.initialNumberOfItems = 0;
            this.initialNumberOfHiddenItems = 0;
            
            this.copiedNumberOfDataStores = 0;
            this.copiedNumberOfSites = 0;
            this.copiedNumberOfLists = 0;
            this.copiedNumberOfHiddenLists = 0;
            this.copiedNumberOfFolders = 0;
            this.copiedNumberOfHiddenFolders = 0;
            this.copiedNumberOfItems = 0;
            this.copiedNumberOfHiddenItems = 0;
            this.copiedNumberOfRevisions = 0;
            
            
            // The dictionaries are emptied rather than replaced, so references handed out earlier
            // by the Failures properties stay attached to the live, now empty, instances.
            this.dataStoreFailures.Clear();
            this.siteFailures.Clear();
            this.listFailures.Clear();
            this.hiddenListFailures.Clear();
            this.folderFailures.Clear();
            this.hiddenFolderFailures.Clear();
            this.itemFailures.Clear();
            this.hiddenItemFailures.Clear();

            // The completion state and begin counters are auto-properties, so they are reset here
            // explicitly along with the fields.
            this.CompletedException = null;
            this.Canceled = false;
            this.UserState = null;
            
            // Begin counters are zeroed here but not by OnProcessBegin, so two runs without a
            // Clear in between add their starts together.
            this.ItemBegin = 0;
            this.HiddenItemBegin = 0;
            this.RevisionBegin = 0;
            this.FolderBegin = 0;
            this.HiddenFolderBegin = 0;
            this.ListBegin = 0;
            this.HiddenListBegin = 0;
            this.SiteBegin = 0;
            this.DataStoreBegin = 0;
        }

        /// <summary>
        /// Takes action to manage process info based on the arguments supplied by the OnProcessCompleted event.
        /// </summary>
        /// <param name="args"></param>
        public void OnProcessCompleted(ProcessCompletedArgs args)
        {
            // Overwrites the previous completion state and leaves all counters and tallies
            // untouched.
            this.CompletedException = args.Error;
            this.Canceled = args.Cancelled;
            this.UserState = args.UserState;
        }

        /// <summary>
        /// Takes action to manage process info based on the arguments supplied by the OnProcessBegin event.
        /// </summary>
        /// <param name="args"></param>
        public void OnProcessBegin(ProcessBeginArgs args)
        {
            // Takes the expected count for each of the eight object types from args.Counts and
            // casts it to int; this fills only the initial totals.
            this.initialNumberOfDataStores = (int) args.Counts[PowerControlsObjectType.DataStore];
            this.initialNumberOfSites = (int) args.Counts[PowerControlsObjectType.Site];
            this.initialNumberOfLists = (int) args.Counts[PowerControlsObjectType.List];
            this.initialNumberOfHiddenLists = (int) args.Counts[PowerControlsObjectType.ListHidden];
            this.initialNumberOfFolders = (int) args.Counts[PowerControlsObjectType.ItemFolder];
            this.initialNumberOfHiddenFolders = (int) args.Counts[PowerControlsObjectType.ItemFolderHidden];
            this.initialNumberOfItems = (int) args.Counts[PowerControlsObjectType.Item];
            this.initialNumberOfHiddenItems = (int) args.Counts[PowerControlsObjectType.ItemHidden];
        }


        /// <summary>
        /// Takes action to manage process info based on the arguments supplied by the OnProcessUpdate event.
        /// </summary>
        /// <param name="args"></param>
        public void OnProcessUpdate(ProcessUpdateArgs args)
        {
            string methodName = "ProcessManagerInfo.OnProcessUpdate";
            Diagnostics.Logger.MethodStart(methodName);

            // Args that are not SharePointProcessUpdateArgs, including null, change nothing; only
            // the start and end of the method are logged.
            SharePointProcessUpdateArgs myArgs = args as SharePointProcessUpdateArgs;
            
            if (myArgs != null)
            {
                Diagnostics.Logger.Write(string.Format("ProcessStatus is '{0}'", myArgs.ProcessStatus.ToString()));

                // A status is either a start (CopyBegin), a success (CopyCompletedSuccessfully) or
                // a failure, which covers every other value.
                switch (myArgs.ProcessStatus)
                {
                    case SharePointProcessStatus.CopyBegin:
                        // An object type not listed here reaches the silent default, so a start
                        // for such a type is simply not counted.
                        switch (myArgs.PowerControlsObjectType)
                        {
                            case PowerControlsObjectType.DataStore:
                                this.DataStoreBegin++;
                                break;
                            case PowerControlsObjectType.Site:
                                this.SiteBegin++;
                                break;
                            case PowerControlsObjectType.List:
                                this.ListBegin++;
                                break;
                            case PowerControlsObjectType.ListHidden:
                                this.HiddenListBegin++;
                                break;
                            case PowerControlsObjectType.ItemFolder:
                                this.FolderBegin++;
                                break;
                            case PowerControlsObjectType.ItemFolderHidden:
                                this.HiddenFolderBegin++;
                                break;
                            case PowerControlsObjectType.Item:
                                // A non-current version of an Item counts as a revision start, so
                                // ItemBegin counts only current versions.
                                if (myArgs.IsCurrentVersion)
                                {
                                    this.ItemBegin++;
                                } else {
                                    this.RevisionBegin++;
                                }
                                break;
                            // ItemHidden is not split by IsCurrentVersion, so every hidden version
                            // goes into HiddenItemBegin.
                            case PowerControlsObjectType.ItemHidden:
                                this.HiddenItemBegin++;
                                break;
                            default:
                                break;
                        }
                        break;
                
                    case SharePointProcessStatus.CopyCompletedSuccessfully:
                        // Unlike the start branch, an unlisted object type here throws, so a
                        // success may only be reported for the eight handled types.
                        switch (myArgs.PowerControlsObjectType)
                        {
                            case PowerControlsObjectType.DataStore:
                                this.copiedNumberOfDataStores++;
                                break;
                            case PowerControlsObjectType.Site:
                                this.copiedNumberOfSites++;
                                break;
                            case PowerControlsObjectType.List:
                                this.copiedNumberOfLists++;
                                break;
                            case PowerControlsObjectType.ListHidden:
                                this.copiedNumberOfHiddenLists++;
                                break;
                            case PowerControlsObjectType.ItemFolder:
                                this.copiedNumberOfFolders++;
                                break;
                            case PowerControlsObjectType.ItemFolderHidden:
                                this.copiedNumberOfHiddenFolders++;
                                break;
                            case PowerControlsObjectType.Item:
                                // Same split as at start: a current version adds to
                                // copiedNumberOfItems, any other version adds to
                                // copiedNumberOfRevisions.
                                if (myArgs.IsCurrentVersion)
                                {
                                    this.copiedNumberOfItems++;
                                } else {
                                    this.copiedNumberOfRevisions++;
                                }
                                break;
                            case PowerControlsObjectType.ItemHidden:
                                this.copiedNumberOfHiddenItems++;
                                break;
                            default:
                                // The exception leaves OnProcessUpdate before MethodEnd is logged,
                                // and no counter has changed at that point.
                                throw new ArgumentException("Invalid PowerControlsObjectType for CopyCompletedSuccessfully");
                        }
                        break;

                    
                    // These labels share the block with default, so the list has no effect on the
                    // result: None and any status not named here are tallied as failures too.
                    case SharePointProcessStatus.None:
                    case SharePointProcessStatus.DuplicateObject:
                    case SharePointProcessStatus.DuplicateRecycleBinObject:
                    case SharePointProcessStatus.ContentTypeNotSupported:
                    case SharePointProcessStatus.GenericError:
                    case SharePointProcessStatus.CopyCompletedWithErrors:
                    case SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied:
                    case SharePointProcessStatus.ParentFolderDoesNotExist:
                    case SharePointProcessStatus.DiscussionRootCopyNotAllowed:
                    case SharePointProcessStatus.DiscussionRootCopyAsItemNotAllowed:
                    case SharePointProcessStatus.DiscussionItemCopyNotAllowed:
                    case SharePointProcessStatus.TextBoxListContainsData:
                    case SharePointProcessStatus.ListTypeNotSupported:
                    case SharePointProcessStatus.ItemTypeNotSupported:
                    case SharePointProcessStatus.ListDoesNotSupportAllContentTypes:
                    case SharePointProcessStatus.ListDoesNotSupportAttachments:
                    case SharePointProcessStatus.ContentTypeFromFeature:
                    case SharePointProcessStatus.MeetingWorkspaceListNotAllowed:
                    case SharePointProcessStatus.BlogListNotAllowed:
                    case SharePointProcessStatus.FoldersNotAllowed:
                    case SharePointProcessStatus.FoldersNotAllowedInSlideLibrary:
                    case SharePointProcessStatus.CouldNotDeleteItem:
                    case SharePointProcessStatus.StoredProcedureError:
                    case SharePointProcessStatus.DirNameLeafNameTooLong:
                    case SharePointProcessStatus.RecurringToNonRecurring:
                    case SharePointProcessStatus.NonRecurringToRecurring:
                    case SharePointProcessStatus.RecurrenceInstanceFolderError:
                    case SharePointProcessStatus.RecurringMeetingLibraryRootCopy:
                    case SharePointProcessStatus.TransactionTimeout:
                    case SharePointProcessStatus.AccessDenied:
                    case SharePointProcessStatus.NotEnoughStorageSpaceOnTarget:
                    case SharePointProcessStatus.NetworkLocationUnreachable:
                    case SharePointProcessStatus.NetworkNameNotAvailable:
                    case SharePointProcessStatus.NetworkPathNotFound:
                    case SharePointProcessStatus.IOUnknownError:
                    case SharePointProcessStatus.WebPartLinkPointersListDoesNotExist:
                    case SharePointProcessStatus.WorkflowAssociationNotCopied:
                    case SharePointProcessStatus.RecurringMeetingSiteCopyNeedsCalendarList:
                    case SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem:
                    case SharePointProcessStatus.FailedToCreateSiteGroup:
                    case SharePointProcessStatus.NonSupportedWebPartCopied:
                    case SharePointProcessStatus.ItemLinkPointerDoesNotExist:
                    case SharePointProcessStatus.ItemWorkflowNotCopied:
                    case SharePointProcessStatus.ItemContainsHttpPath:
                    case SharePointProcessStatus.TargetSitePublishingFeatureNotActivated:
                    case SharePointProcessStatus.SiteDoesNotSupportWorkflowAssociation:
                    case SharePointProcessStatus.TargetSiteEnterpriseFeatureNotActivated:
                    case SharePointProcessStatus.TargetLocationDoesNotExist:
                    case SharePointProcessStatus.TargetSiteCollectionHasReadOnlyLock:
                    case SharePointProcessStatus.TargetSiteCollectionHasNoAccessLock:
                    case SharePointProcessStatus.TargetSiteCollectionHasAddingContentPreventedLock:
                    case SharePointProcessStatus.WorkflowTaskNotSupported:
                    case SharePointProcessStatus.TargetPublishingPageLayoutDoesNotExist:
                    case SharePointProcessStatus.SiteDataNotCopied:
                    case SharePointProcessStatus.SiteNavNodeNotAdded:
                    case SharePointProcessStatus.AlertsDisabled:
                    case SharePointProcessStatus.AlertsExceededMax:
                    case SharePointProcessStatus.UserCancelledOperation:
                    case SharePointProcessStatus.UserCancelledOperationBeforeAnythingWasCopied:
                    case SharePointProcessStatus.FileStreamNotFound:
                    case SharePointProcessStatus.TargetSiteDoesNotSupportSourceFeature:
                    case SharePointProcessStatus.ItemVersionNotSupported:
                    case SharePointProcessStatus.TargetAuthenticationMismatch:
                    default:
                        // For example, an ItemFolder update with AccessDenied raises
                        // folderFailures[AccessDenied] from absent to 1, and the next such update
                        // raises it to 2.
                        this.AddProcessFailure(myArgs);
                        break;
                }
            }

            Diagnostics.Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// This method places a process failure in the appropriate object category.
        /// </summary>
        /// <param name="updateArgs"></param>
        public void AddProcessFailure(SharePointProcessUpdateArgs updateArgs)
        {
            // Chooses the dictionary by object type and the key by status, so the same status is
            // counted separately for each type.
            switch (updateArgs.PowerControlsObjectType)
            {
                case PowerControlsObjectType.DataStore:
                    // The key is looked up first because the indexer increment needs an existing
                    // entry; a new status starts at 1.
                    if (this.dataStoreFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.dataStoreFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.dataStoreFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                case PowerControlsObjectType.Site:
                    if (this.siteFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.siteFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.siteFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                case PowerControlsObjectType.List:
                    if (this.listFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.listFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.listFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                case PowerControlsObjectType.ListHidden:
                    if (this.hiddenListFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.hiddenListFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.hiddenListFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                case PowerControlsObjectType.ItemFolder:
                    if (this.folderFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.folderFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.folderFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                case PowerControlsObjectType.ItemFolderHidden:
                    if (this.hiddenFolderFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.hiddenFolderFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.hiddenFolderFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                // Item failures are not split into current versions and revisions, unlike the
                // start and success counts.
                case PowerControlsObjectType.Item:
                    if (this.itemFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.itemFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.itemFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                case PowerControlsObjectType.ItemHidden:
                    if (this.hiddenItemFailures.ContainsKey(updateArgs.ProcessStatus))
                    {
                        this.hiddenItemFailures[updateArgs.ProcessStatus]++;
                    }
                    else
                    {
                        this.hiddenItemFailures.Add(updateArgs.ProcessStatus, 1);
                    }
                    break;
                default:
                    // An object type outside the eight handled ones throws, and nothing is
                    // recorded for it.
                    throw new ArgumentException("Invalid PowerControlsObjectType for failure");
            }
        }

        /// <summary>
        /// Filled by OnProcessBegin and set to zero by Clear; the public setter lets callers
        /// overwrite the value.
        /// </summary>
        public int InitialNumberOfDataStores
        {
            get
            {
                return initialNumberOfDataStores;
            }
            set
            {
                initialNumberOfDataStores = value;
            }
        }

        public int InitialNumberOfSites
        {
            get
            {
                return initialNumberOfSites;
            }
            set
            {
                initialNumberOfSites = value;
            }
        }

        public int InitialNumberOfLists
        {
            get
            {
                return initialNumberOfLists;
            }
            set
            {
                initialNumberOfLists = value;
            }
        }

        /// <summary>
        /// Hidden lists have their own expected total, separate from InitialNumberOfLists; Counts
        /// supplies it under ListHidden.
        /// </summary>
        public int InitialNumberOfHiddenLists
        {
            get
            {
                return initialNumberOfHiddenLists;
            }
            set
            {
                initialNumberOfHiddenLists = value;
            }
        }

        public int InitialNumberOfFolders
        {
            get
            {
                return initialNumberOfFolders;
            }
            set
            {
                initialNumberOfFolders = value;
            }
        }

        public int InitialNumberOfHiddenFolders
        {
            get
            {
                return initialNumberOfHiddenFolders;
            }
            set
            {
                initialNumberOfHiddenFolders = value;
            }
        }

        public int InitialNumberOfItems
        {
            get
            {
                return initialNumberOfItems;
            }
            set
            {
                initialNumberOfItems = value;
            }
        }

        /// <summary>
        /// Has no revision counterpart, since OnProcessBegin reads no count for revisions.
        /// </summary>
        public int InitialNumberOfHiddenItems
        {
            get
            {
                return initialNumberOfHiddenItems;
            }
            set
            {
                initialNumberOfHiddenItems = value;
            }
        }

        /// <summary>
        /// Raised by OnProcessUpdate on each successful DataStore copy; a caller's assignment is
        /// kept until the next increment or Clear.
        /// </summary>
        public int CopiedNumberOfDataStores
        {
            get
            {
                return copiedNumberOfDataStores;
            }
            set
            {
                copiedNumberOfDataStores = value;
            }
        }

        public int CopiedNumberOfSites
        {
            get
            {
                return copiedNumberOfSites;
            }
            set
            {
                copiedNumberOfSites = value;
            }
        }

        public int CopiedNumberOfLists
        {
            get
            {
                return copiedNumberOfLists;
            }
            set
            {
                copiedNumberOfLists = value;
            }
        }

        public int CopiedNumberOfHiddenLists
        {
            get
            {
                return copiedNumberOfHiddenLists;
            }
            set
            {
                copiedNumberOfHiddenLists = value;
            }
        }

        public int CopiedNumberOfFolders
        {
            get
            {
                return copiedNumberOfFolders;
            }
            set
            {
                copiedNumberOfFolders = value;
            }
        }

        public int CopiedNumberOfHiddenFolders
        {
            get
            {
                return copiedNumberOfHiddenFolders;
            }
            set
            {
                copiedNumberOfHiddenFolders = value;
            }
        }

        /// <summary>
        /// Counts only current item versions; non-current versions go to CopiedNumberOfRevisions.
        /// </summary>
        public int CopiedNumberOfItems
        {
            get
            {
                return copiedNumberOfItems;
            }
            set
            {
                copiedNumberOfItems = value;
            }
        }

        public int CopiedNumberOfHiddenItems
        {
            get
            {
                return copiedNumberOfHiddenItems;
            }
            set
            {
                copiedNumberOfHiddenItems = value;
            }
        }

        /// <summary>
        /// Counts successful copies of non-current Item versions and has no matching initial total,
        /// so it cannot be set against an expected count.
        /// </summary>
        public int CopiedNumberOfRevisions
        {
            get
            {
                return copiedNumberOfRevisions;
            }
            set
            {
                copiedNumberOfRevisions = value;
            }
        }


        /// <summary>
        /// Returns the live dictionary rather than a snapshot, so the caller sees later updates and
        /// any change the caller makes alters the stored tallies.
        /// </summary>
        public Dictionary<SharePointProcessStatus, int> DataStoreFailures
        {
            get
            {
                return dataStoreFailures;
            }
        }

        public Dictionary<SharePointProcessStatus, int> SiteFailures
        {
            get
            {
                return siteFailures;
            }
        }

        public Dictionary<SharePointProcessStatus, int> ListFailures
        {
            get
            {
                return listFailures;
            }
        }
        
        public Dictionary<SharePointProcessStatus, int> HiddenListFailures
        {
            get
            {
                return hiddenListFailures;
            }
        }

        public Dictionary<SharePointProcessStatus, int> FolderFailures
        {
            get
            {
                return folderFailures;
            }
        }

        public Dictionary<SharePointProcessStatus, int> HiddenFolderFailures
        {
            get
            {
                return hiddenFolderFailures;
            }
        }

        public Dictionary<SharePointProcessStatus, int> ItemFailures
        {
            get
            {
                return itemFailures;
            }
        }

        /// <summary>
        /// Keyed only by status, so hidden items that failed with the same status share one entry
        /// whatever their version.
        /// </summary>
        public Dictionary<SharePointProcessStatus, int> HiddenItemFailures
        {
            get
            {
                return hiddenItemFailures;
            }
        }


        /// <summary>
        /// Set only by OnProcessCompleted and reset to null by Clear.
        /// </summary>
        public Exception CompletedException { get; set; }

        /// <summary>
        /// Taken from args.Cancelled in OnProcessCompleted; Clear sets it back to false.
        /// </summary>
        public bool Canceled { get; set; }

        /// <summary>
        /// Holds whatever object the completed event carried, unchanged; Clear sets it to null.
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// Start counters raised by OnProcessUpdate on CopyBegin, one per object type, and zeroed
        /// only by Clear.
        /// </summary>
        public int ItemBegin { get; set; }

        public int HiddenItemBegin { get; set; }

        /// <summary>
        /// Counts starts of non-current Item versions, kept apart from ItemBegin.
        /// </summary>
        public int RevisionBegin { get; set; }

        public int FolderBegin { get; set; }

        public int HiddenFolderBegin { get; set; }

        public int ListBegin { get; set; }

        public int HiddenListBegin { get; set; }

        public int SiteBegin { get; set; }

        /// <summary>
        /// Like the other start counters, it is not checked against InitialNumberOfDataStores, so
        /// it can exceed that total.
        /// </summary>
        public int DataStoreBegin { get; set; }
    }
}
