/*
 * Editable child object that pairs one role with one menu entry; MakeAvailable tells whether the
 * role gets that menu. Except for MakeAvailable, CreatedBy and HasExpand, every value is loaded
 * from a RoleMenuDto or set by a create method, and callers cannot change it. Saving never edits a
 * row in place: Insert adds the pair only when MakeAvailable is true, Update deletes the pair and
 * adds it back only when it is true, and DeleteSelf removes it by menu and role. LinkUrl,
 * IconName, HasExpand, MenuLevel and Ord are not filled by Fetch.
 */
using System;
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
    public class RoleMenu : CslaBaseTypes.BusinessBase<RoleMenu>
    {
        /// <summary>
        /// Gets the RoleId property.
        /// </summary>
        public static readonly PropertyInfo<int> RoleIdProperty = RegisterProperty<int>(nameof(RoleId));
        /// <summary>
        /// Gets or sets the RoleId.
        /// </summary>
        [Display(Name = "Role Id")]
        public int RoleId
        {
            get { return GetProperty(RoleIdProperty); }
            // Private setters through LoadProperty: these values change only inside this class,
            // without rules and without marking the object changed.
            private set { LoadProperty(RoleIdProperty, value); }
        }

        /// <summary>
        /// Gets the MenuId property.
        /// </summary>
        public static readonly PropertyInfo<string> MenuIdProperty = RegisterProperty<string>(nameof(MenuId));
        /// <summary>
        /// Gets or sets the MenuId.
        /// </summary>
        [Display(Name = "Menu Id")]
        public string MenuId
        {
            get { return GetProperty(MenuIdProperty); }
            private set { LoadProperty(MenuIdProperty, value); }
        }

        /// <summary>
        /// Gets the MenuParentId property.
        /// </summary>
        public static readonly PropertyInfo<string> MenuParentIdProperty = RegisterProperty<string>(nameof(MenuParentId));
        /// <summary>
        /// Gets or sets the MenuParentId.
        /// </summary>
        public string MenuParentId
        {
            get { return GetProperty(MenuParentIdProperty); }
            private set { LoadProperty(MenuParentIdProperty, value); }
        }

        /// <summary>
        /// Gets the MenuTitle property.
        /// </summary>
        public static readonly PropertyInfo<string> MenuTitleProperty = RegisterProperty<string>(nameof(MenuTitle));
        /// <summary>
        /// Gets or sets the MenuTitle.
        /// </summary>
        [Display(Name = "Menu Title")]
        public string MenuTitle
        {
            get { return GetProperty(MenuTitleProperty); }
            private set { LoadProperty(MenuTitleProperty, value); }
        }

        /// <summary>
        /// Gets the LinkUrl property.
        /// </summary>
        public static readonly PropertyInfo<string> LinkUrlProperty = RegisterProperty<string>(nameof(LinkUrl));
        /// <summary>
        /// Gets or sets the LinkUrl.
        /// </summary>
        public string LinkUrl
        {
            get { return GetProperty(LinkUrlProperty); }
            private set { LoadProperty(LinkUrlProperty, value); }
        }

        /// <summary>
        /// Gets the IconName property.
        /// </summary>
        public static readonly PropertyInfo<string> IconNameProperty = RegisterProperty<string>(nameof(IconName));
        /// <summary>
        /// Gets or sets the IconName.
        /// </summary>
        public string IconName
        {
            get { return GetProperty(IconNameProperty); }
            private set { LoadProperty(IconNameProperty, value); }
        }

        /// <summary>
        /// Gets the IsSubmenu property.
        /// </summary>
        public static readonly PropertyInfo<bool> IsSubmenuProperty = RegisterProperty<bool>(nameof(IsSubmenu));
        /// <summary>
        /// Gets or sets the IsSubmenu.
        /// </summary>
        public bool IsSubmenu
        {
            get { return GetProperty(IsSubmenuProperty); }
            private set { LoadProperty(IsSubmenuProperty, value); }
        }

        /// <summary>
        /// Gets the HasExpand property.
        /// </summary>
        public static readonly PropertyInfo<bool> HasExpandProperty = RegisterProperty<bool>(nameof(HasExpand));
        /// <summary>
        /// Gets or sets the HasExpand.
        /// </summary>
        public bool HasExpand
        {
            get { return GetProperty(HasExpandProperty); }
            // HasExpand can be set publicly, but through LoadProperty, so setting it runs no rules
            // or authorization and does not mark the object changed.
            set { LoadProperty(HasExpandProperty, value); }
        }

        public static readonly PropertyInfo<int> MenuLevelProperty = RegisterProperty<int>(nameof(MenuLevel));
        public int MenuLevel
        {
            get { return GetProperty(MenuLevelProperty); }
            private set { LoadProperty(MenuLevelProperty, value); }
        }

        public static readonly PropertyInfo<bool> MakeAvailableProperty = RegisterProperty<bool>(nameof(MakeAvailable));
        public bool MakeAvailable
        {
            get { return GetProperty(MakeAvailableProperty); }
            // Changing MakeAvailable through SetProperty applies the Administrator write rule and
            // marks the object changed, so the parent's save calls Update for it.
            set { SetProperty(MakeAvailableProperty, value); }
        }
        public static readonly PropertyInfo<int> OrdProperty = RegisterProperty<int>(nameof(Ord));
        public int Ord
        {
            get { return GetProperty(OrdProperty); }
            private set { LoadProperty(OrdProperty, value); }
        }

        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(nameof(CreatedBy));
        public string CreatedBy
        {
            get { return GetProperty(CreatedByProperty); }
            // CreatedBy also goes through SetProperty but has no write rule of its own.
            set { SetProperty(CreatedByProperty, value); }
        }

        public RoleMenu()
        {
            // Marked as a child, so it is saved only through its parent's save and not on its own.
            MarkAsChild();
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // MakeAvailable is the only property given a write rule here.
            BusinessRules.AddRule(new IsInRole(AuthorizationActions.WriteProperty, MakeAvailableProperty, Roles.Administrator));
        }

        #region Factory Methods

        [CreateChild]
        private void Create()
        {
            // Runs every rule against default values; no role or menu is assigned.
            BusinessRules.CheckRules();
        }

        [CreateChild]
        private void Create(string createdby, int role2edit)
        {
            // Sets the role and creator and leaves MenuId at its default, then checks all rules.
            this.RoleId = role2edit;
            this.CreatedBy = createdby;
            BusinessRules.CheckRules();
        }

        [FetchChild]
        private void Fetch(RoleMenuDto data)
        {
            // BypassPropertyChecks lets MakeAvailable and CreatedBy, which use SetProperty, load
            // without authorization or rule checks.
            using (BypassPropertyChecks)
            {
                RoleId = data.RoleId;
                MenuId = data.MenuId;
                MenuParentId = data.MenuParentId;
                MenuTitle = data.MenuTitle;
                IsSubmenu = data.IsSubmenu;
                MakeAvailable = data.MakeAvailable;
                CreatedBy = data.CreatedBy;
            }
        }

        [InsertChild]
        private void Insert([Inject] IRoleMenuDal dal)
        {
            using (BypassPropertyChecks)
            {
                // Only the role, menu and creator are sent, and only when MakeAvailable is true,
                // as in Update.
                var item = new RoleMenuDto()
                {
                    RoleId = this.RoleId,
                    MenuId = this.MenuId,
                    CreatedBy = this.CreatedBy
                };
                if (MakeAvailable)
                {
                    dal.Insert(item);
                }
            }
        }

        [UpdateChild]
        private void Update([Inject] IRoleMenuDal dal)
        {
            using (BypassPropertyChecks)
            {
                // The DTO carries only menu, role and creator, the same fields Insert sends.
                var item = new RoleMenuDto()
                {
                    MenuId = this.MenuId,
                    RoleId = this.RoleId,
                    CreatedBy = this.CreatedBy
                };
                // Deleting before inserting makes the stored row match MakeAvailable whatever it
                // was before: turning MakeAvailable from true to false leaves no row, and keeping
                // it true leaves one fresh row. Inserting first would delete the row that was just
                // added.
                dal.Delete(item);
                if (MakeAvailable)
                {
                    dal.Insert(item);
                }
            }
        }

        [DeleteSelfChild]
        private void DeleteSelf([Inject] IRoleMenuDal dal)
        {
            using (BypassPropertyChecks)
            {
                // Deletes by MenuId and RoleId, unlike Update, which deletes by passing a DTO.
                dal.Delete(MenuId, RoleId);
            }
        }
        #endregion

    }
}
