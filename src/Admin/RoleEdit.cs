/*
 * Editable child object for one role, held inside a RoleEditBindingList and saved when that list
 * saves. Fetch loads it from a RoleDto. Insert and Update send a RoleDto to IRoleDal and copy back
 * the values the data layer puts on that same DTO, and DeleteSelf removes the role by RoleId. Its
 * rules limit writes of the id, name, type and rank to the Administrator role and reject a RoleId
 * that another item in the same list already holds.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;
using GardeTro.Dal;
using GardeTro.Library.CslaBaseTypes;
using GardeTro.Library.Security;

namespace GardeTro.Library.Admin
{
    [Serializable]
    public class RoleEdit : CslaBaseTypes.BusinessBase<RoleEdit>
    {
        /// <summary>
        /// Gets the RoleId property.
        /// </summary>
        public static readonly PropertyInfo<int> RoleIdProperty = RegisterProperty<int>(nameof(RoleId));

        /// <summary>
        /// Gets or sets the RoleId.
        /// </summary>
        [Display(Name = "Id")]
        public int RoleId
        {
            get { return GetProperty(RoleIdProperty); }
            // The private setter uses LoadProperty, so RoleId changes only inside this class
            // (Fetch, Insert, Update) and runs no rules when it does.
            private set { LoadProperty(RoleIdProperty, value); }
        }

        /// <summary>
        /// Gets the RoleName property.
        /// </summary>
        public static readonly PropertyInfo<string> RoleNameProperty = RegisterProperty<string>(nameof(RoleName));

        /// <summary>
        /// Gets or sets the RoleName.
        /// </summary>
        [Required]
        [Display(Name = "Name")]
        public string RoleName
        {
            get { return GetProperty(RoleNameProperty); }
            set { SetProperty(RoleNameProperty, value); }
        }

        /// <summary>
        /// Gets the RoleType property.
        /// </summary>
        public static readonly PropertyInfo<int> RoleTypeProperty = RegisterProperty<int>(nameof(RoleType));

        /// <summary>
        /// Gets or sets the RoleType.
        /// </summary>
        [Display(Name = "Type")]
        public int RoleType
        {
            get { return GetProperty(RoleTypeProperty); }
            set { SetProperty(RoleTypeProperty, value); }
        }

        /// <summary>
        /// Gets the RoleRank property.
        /// </summary>
        public static readonly PropertyInfo<int> RoleRankProperty = RegisterProperty<int>(nameof(RoleRank));

        /// <summary>
        /// Gets or sets the RoleRank.
        /// </summary>
        [Display(Name = "Rank")]
        public int RoleRank
        {
            get { return GetProperty(RoleRankProperty); }
            // Set only by Create(rank, createdby), Fetch and Insert. LoadProperty stores the rank
            // without running rules.
            private set { LoadProperty(RoleRankProperty, value); }
        }

        /// <summary>
        /// Gets the CreatedBy property.
        /// </summary>
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(nameof(CreatedBy));

        /// <summary>
        /// Gets or sets the CreatedBy.
        /// </summary>
        public string CreatedBy
        {
            get { return GetProperty(CreatedByProperty); }
            set { SetProperty(CreatedByProperty, value); }
        }

        /// <summary>
        /// Byte value supplied by the data layer. Update passes it back to IRoleDal and then
        /// replaces it with what the call leaves on the DTO. The attributes hide it from designers
        /// and editor member lists.
        /// </summary>
        public static readonly PropertyInfo<byte[]> LastChangedProperty = RegisterProperty<byte[]>(nameof(LastChanged));
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte[] LastChanged
        {
            get { return GetProperty(LastChangedProperty); }
            set { SetProperty(LastChangedProperty, value); }
        }

        public RoleEdit()
        {
            // As a child, the object is not saved on its own; its parent list's save calls the
            // child insert, update and delete methods below.
            MarkAsChild();
        }

        protected override void AddBusinessRules()
        {
            // The base rules are added first, then the uniqueness check on RoleId and the
            // Administrator-only write rules for id, name, type and rank. CreatedBy and
            // LastChanged get no write rule here.
            base.AddBusinessRules();
            // Because RoleId is changed only through LoadProperty, this rule runs when all rules
            // are checked, as in the Create methods, and not when RoleId is loaded.
            BusinessRules.AddRule( new NoDuplicates { PrimaryProperty = RoleIdProperty });
            BusinessRules.AddRule(new IsInRole(AuthorizationActions.WriteProperty, RoleIdProperty, Roles.Administrator));
            BusinessRules.AddRule(new IsInRole(AuthorizationActions.WriteProperty, RoleNameProperty, Roles.Administrator));
            BusinessRules.AddRule(new IsInRole(AuthorizationActions.WriteProperty, RoleTypeProperty, Roles.Administrator));
            BusinessRules.AddRule(new IsInRole(AuthorizationActions.WriteProperty, RoleRankProperty, Roles.Administrator));
        }

        /// <summary>
        /// Rule that fails when another item in the same parent list has this RoleId. The parent is
        /// cast to RoleEditBindingList; with no parent, nothing is checked and the rule passes.
        /// </summary>
        public class NoDuplicates : BusinessRule
        {
            protected override void Execute(IRuleContext context)
            {
                var me = (RoleEdit)context.Target;
                // This is a direct cast, so a parent of any other type throws InvalidCastException
                // instead of skipping the check.
                var list = (RoleEditBindingList)me.Parent;
                if (list !=null)
                {
                    foreach (var item in list)
                    {
                        // Items are skipped by reference so the target never matches itself. With
                        // RoleIds 1, 2 and 2 in the list, the rule fails for either item holding 2
                        // and passes for 1.
                        if (item.RoleId == me.ReadProperty(RoleEdit.RoleIdProperty) && item != me)
                        {
                            context.AddErrorResult("Role Id must be unique");
                            // Stopping at the first match adds only one error however many
                            // duplicates exist.
                            return;
                        }
                    }
                }
            }
        }

        #region Factory Methods

        [CreateChild]
        private void Create()
        {
            // Runs every rule against the default values, so a blank role starts with its broken
            // rules already known.
            BusinessRules.CheckRules();
        }

        [CreateChild]
        private void Create(int rank, string createdby)
        {
            // Assigns RoleType 4, the given rank and the creator, then checks all rules so the new
            // item's broken rules are known before it is used.
            RoleType = 4;
            RoleRank = rank;
            CreatedBy = createdby;
            BusinessRules.CheckRules();
        }

        [FetchChild]
        private void Fetch(RoleDto data)
        {
            // BypassPropertyChecks lets SetProperty for name, type, creator and LastChanged store
            // the loaded values without authorization or rule checks.
            using (BypassPropertyChecks)
            {
                RoleId = data.RoleId;
                RoleName = data.RoleName;
                RoleType = data.RoleType;
                RoleRank = data.RoleRank;
                CreatedBy = data.CreatedBy;
                LastChanged = data.LastChanged;
            }
        }

        [InsertChild]
        private void Insert([Inject] IRoleDal dal)
        {
            using (BypassPropertyChecks)
            {
                // RoleId and RoleRank are not sent; the data layer is expected to set them, and
                // LastChanged, on this DTO.
                var item = new RoleDto() { 
                    RoleName = this.RoleName,
                    RoleType = this.RoleType,
                    CreatedBy = this.CreatedBy
                };
                // The three values are read back from the same DTO object after the call, so
                // dal.Insert must write them onto the instance it is given.
                dal.Insert(item);
                this.RoleId = item.RoleId;
                this.RoleRank = item.RoleRank;
                this.LastChanged = item.LastChanged;
            }
        }

        [UpdateChild]
        private void Update([Inject] IRoleDal dal)
        {
            using (BypassPropertyChecks)
            {
                // RoleRank and CreatedBy are not sent on update; RoleId and LastChanged are sent,
                // and both are read back from the DTO afterwards.
                var item = new RoleDto()
                {
                    RoleId = this.RoleId,
                    RoleName = this.RoleName,
                    RoleType = this.RoleType,
                    LastChanged = this.LastChanged
                };
                dal.Update(item);
                this.RoleId = item.RoleId;
                this.LastChanged = item.LastChanged;
            }
        }

        [DeleteSelfChild]
        private void DeleteSelf([Inject] IRoleDal dal)
        {
            using (BypassPropertyChecks)
            {
                // Called for an item removed from the list once the list saves; the role is
                // deleted by RoleId alone.
                dal.Delete(this.RoleId);
            }
        }
        #endregion
    }
}
