/*
 * Editable menu card item built on CSLA: registered properties hold the item's code, names, two
 * prices, flags, level, order, kitchen and image data, and data portal handlers copy them to and
 * from a MenuCardDto through an injected IMenuCardDal. The static factories send create, fetch and
 * delete requests through IDataPortal, which routes each request to the handler whose parameters
 * match. Create runs locally and only checks rules, and Fetch loads one card by id. On save, CSLA
 * picks Insert, Update or DeleteSelf from the object's new, dirty and deleted state. Insert and
 * Update build a DTO, call the DAL and then read generated values back from that same DTO
 * instance.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Csla;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;
using GardeTro.Library.CslaBaseTypes;
namespace GardeTro.Library
{
    /// <summary>
    /// Of all the properties, only MenuItemCode and MenuCardDescriptShort carry [Required]; the
    /// rest accept any value of their type.
    /// </summary>
    [Serializable]
    public class MenuCardEdit : CslaBaseTypes.BusinessBase<MenuCardEdit>
    {
        [Display(Name = "Menu Card Id")]
        public int MenuCardId
        {
            get { return GetProperty(MenuCardIdProperty); }
            // LoadProperty rather than SetProperty, so assigning the id runs no rules or
            // authorization and does not mark the object dirty the way the other setters do.
            set { LoadProperty(MenuCardIdProperty, value); }
        }

        /// <summary>
        /// Each PropertyInfo is registered under nameof of its property, so GetProperty and
        /// SetProperty find the backing field by that name.
        /// </summary>
        public static readonly PropertyInfo<int> MenuCardIdProperty = RegisterProperty<int>(nameof(MenuCardId));

        [Display(Name = "Parent Menu Card Id")]
        public int? ParentMenuCardId
        {
            get { return GetProperty(ParentMenuCardIdProperty); }
            set { SetProperty(ParentMenuCardIdProperty, value); }
        }

        public static readonly PropertyInfo<int?> ParentMenuCardIdProperty = RegisterProperty<int?>(nameof(ParentMenuCardId));

        [Required]
        [Display(Name = "Menu Item Code")]
        public string MenuItemCode
        {
            get { return GetProperty(MenuItemCodeProperty); }
            set { SetProperty(MenuItemCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> MenuItemCodeProperty = RegisterProperty<string>(nameof(MenuItemCode));

        [Display(Name = "Item Description")]
        public string MenuCardDescript
        {
            get { return GetProperty(MenuCardDescriptProperty); }
            set { SetProperty(MenuCardDescriptProperty, value); }
        }

        public static readonly PropertyInfo<string> MenuCardDescriptProperty = RegisterProperty<string>(nameof(MenuCardDescript));

        [Required]
        [Display(Name = "Item Name")]
        public string MenuCardDescriptShort
        {
            get { return GetProperty(MenuCardDescriptShortProperty); }
            set { SetProperty(MenuCardDescriptShortProperty, value); }
        }

        public static readonly PropertyInfo<string> MenuCardDescriptShortProperty = RegisterProperty<string>(nameof(MenuCardDescriptShort));

        [Display(Name = "Price")]
        public decimal Price
        {
            get { return GetProperty(PriceProperty); }
            set { SetProperty(PriceProperty, value); }
        }

        public static readonly PropertyInfo<decimal> PriceProperty = RegisterProperty<decimal>(nameof(Price));

        /// <summary>
        /// Price2 exists only on this editable object; MenuCardInfo carries Price alone.
        /// </summary>
        [Display(Name = "Price 2")]
        public decimal Price2
        {
            get { return GetProperty(Price2Property); }
            set { SetProperty(Price2Property, value); }
        }

        public static readonly PropertyInfo<decimal> Price2Property = RegisterProperty<decimal>(nameof(Price2));

        [Display(Name = "Is Sub Menu")]
        public bool IsSubmenu
        {
            get { return GetProperty(IsSubmenuProperty); }
            set { SetProperty(IsSubmenuProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsSubmenuProperty = RegisterProperty<bool>(nameof(IsSubmenu));

        [Display(Name = "Level No")]
        public int LevelNo
        {
            get { return GetProperty(LevelNoProperty); }
            set { SetProperty(LevelNoProperty, value); }
        }

        public static readonly PropertyInfo<int> LevelNoProperty = RegisterProperty<int>(nameof(LevelNo));

        [Display(Name = "Is SoldOut")]
        public bool IsSoldOut
        {
            get { return GetProperty(IsSoldOutProperty); }
            set { SetProperty(IsSoldOutProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsSoldOutProperty = RegisterProperty<bool>(nameof(IsSoldOut));

        [Display(Name = "Is Special")]
        public bool IsSpecial
        {
            get { return GetProperty(IsSpecialProperty); }
            set { SetProperty(IsSpecialProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsSpecialProperty = RegisterProperty<bool>(nameof(IsSpecial));

        [Display(Name = "Is Active")]
        public bool IsActive
        {
            get { return GetProperty(IsActiveProperty); }
            set { SetProperty(IsActiveProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsActiveProperty = RegisterProperty<bool>(nameof(IsActive));

        [Display(Name = "Order")]
        public int Ord
        {
            get { return GetProperty(OrdProperty); }
            set { SetProperty(OrdProperty, value); }
        }

        public static readonly PropertyInfo<int> OrdProperty = RegisterProperty<int>(nameof(Ord));

        [Display(Name = "Kitchen")]
        public int KitchenId
        {
            get { return GetProperty(KitchenIdProperty); }
            set { SetProperty(KitchenIdProperty, value); }
        }

        public static readonly PropertyInfo<int> KitchenIdProperty = RegisterProperty<int>(nameof(KitchenId));

        [Display(Name = "Food Image Branch Id")]
        public int? FoodImgBranchId
        {
            get { return GetProperty(FoodImgBranchIdProperty); }
            set { SetProperty(FoodImgBranchIdProperty, value); }
        }

        public static readonly PropertyInfo<int?> FoodImgBranchIdProperty = RegisterProperty<int?>(nameof(FoodImgBranchId));

        [Display(Name = "Food Image Id")]
        public int? FoodImgId
        {
            get { return GetProperty(FoodImgIdProperty); }
            set { SetProperty(FoodImgIdProperty, value); }
        }

        public static readonly PropertyInfo<int?> FoodImgIdProperty = RegisterProperty<int?>(nameof(FoodImgId));

        /// <summary>
        /// The image bytes travel only through this class's Insert and Update DTOs; Fetch loads
        /// them too, while MenuCardInfo keeps just the two image ids.
        /// </summary>
        [Display(Name = "Food Image")]
        public byte[]? FoodImg
        {
            get { return GetProperty(FoodImgProperty); }
            set { SetProperty(FoodImgProperty, value); }
        }

        public static readonly PropertyInfo<byte[]?> FoodImgProperty = RegisterProperty<byte[]?>(nameof(FoodImg));

        [Display(Name = "Image Name")]
        public string ImageName
        {
            get { return GetProperty(ImageNameProperty); }
            set { SetProperty(ImageNameProperty, value); }
        }

        public static readonly PropertyInfo<string> ImageNameProperty = RegisterProperty<string>(nameof(ImageName));

        /// <summary>
        /// CreatedBy is sent to the DAL only by Insert and ModifiedBy only by Update; Fetch loads
        /// neither.
        /// </summary>
        public string? CreatedBy
        {
            get => GetProperty(CreatedByProperty);
            set => SetProperty(CreatedByProperty, value);
        }
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(nameof(CreatedBy));
        public string? ModifiedBy
        {
            get => GetProperty(ModifiedByProperty);
            set => SetProperty(ModifiedByProperty, value);
        }
        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(nameof(ModifiedBy));

        /// <summary>
        /// Hidden from designers and IntelliSense, but still carried through Fetch and Update and
        /// refreshed after Insert and Update.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte[] LastChanged
        {
            get { return GetProperty(LastChangedProperty); }
            set { SetProperty(LastChangedProperty, value); }
        }

        public static readonly PropertyInfo<byte[]> LastChangedProperty = RegisterProperty<byte[]>(nameof(LastChanged));

        public override string ToString()
        {
            // Identifies the card by its numeric id; a new card that has not been inserted yet
            // shows its default id, 0.
            return MenuCardId.ToString();
        }
        protected override void AddBusinessRules()
        {
            // Adds no rules of its own, so the rules checked in Create are only those the base
            // class registers.
            base.AddBusinessRules();
        }
        /// <summary>
        /// Adds the object authorization rules.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Csla.ObjectAuthorizationRules]
        public static void AddObjectAuthorizationRules()
        {
        }
        /// <summary>
        /// branchId is passed to Create.
        /// </summary>
        public static async Task<MenuCardEdit> NewMenuCardAsync(int branchId, IDataPortal<MenuCardEdit> dataPortal)
        {
            // Criteria is the branch id alone, which selects the Create(int) handler.
            return await dataPortal.CreateAsync(branchId);
        }
        /// <summary>
        /// The portal receives both branchId and menuCardId, as the Fetch handler takes them.
        /// </summary>
        public static async Task<MenuCardEdit> GetMenuCardAsync(int branchId, int menuCardId, IDataPortal<MenuCardEdit> dataPortal)
        {
            // Two ints as criteria select Fetch(int, int, IMenuCardDal); the DAL is injected by
            // the portal, not passed here.
            return await dataPortal.FetchAsync(branchId, menuCardId);
        }

        public static MenuCardEdit NewMenuCardEdit(int branchId, int menuCardId, IDataPortal<MenuCardEdit> dataPortal)
        {
            // Only branchId reaches Create(int); the menuCardId argument is not passed on.
            return dataPortal.Create(branchId);
        }

        public static MenuCardEdit GetMenuCard(int branchId, int menuCardId, IDataPortal<MenuCardEdit> dataPortal)
        {
            // Synchronous form of GetMenuCardAsync, reaching the same Fetch handler.
            return dataPortal.Fetch(branchId, menuCardId);
        }
        public static async Task DeleteMenuCardAsync(int branchId, int menuCardId, IDataPortal<MenuCardEdit> dataPortal)
        {
            // Deletes by criteria without loading the object first; the portal calls the Delete
            // handler at the end of this class.
            await dataPortal.DeleteAsync(branchId, menuCardId);
        }
        #region Data Access
        [Create]
        [RunLocal]
        void Create(int branchId)
        {
            // RunLocal keeps this handler in the caller's process with no DAL involved; checking
            // rules at once makes any broken rule visible before the first edit.
            BusinessRules.CheckRules();
        }
        [Fetch]
        void Fetch(int branchId, int menuCardId, [Inject] IMenuCardDal dal)
        {
            // The branch id is not sent to the DAL; the card is looked up by menuCardId alone.
            var data = dal.Fetch(menuCardId);
            // Inside this block the setters skip authorization and rule checks while DTO values
            // are copied in.
            using (BypassPropertyChecks)
            {
                MenuCardId = data.MenuCardId;
                ParentMenuCardId = data.ParentMenuCardId;
                MenuItemCode = data.MenuItemCode;
                MenuCardDescript = data.MenuCardDescript;
                MenuCardDescriptShort = data.MenuCardDescriptShort;
                Price = data.Price;
                Price2 = data.Price2;
                IsSubmenu = data.IsSubmenu;
                LevelNo = data.LevelNo;
                IsSoldOut = data.IsSoldOut;
                IsSpecial = data.IsSpecial;
                IsActive = data.IsActive;
                Ord = data.Ord;
                KitchenId = data.KitchenId;
                FoodImgBranchId = data.FoodImgBranchId;
                FoodImgId = data.FoodImgId;
                FoodImg = data.FoodImg;
                ImageName = data.ImageName;
                LastChanged = data.LastChanged;
            }
        }
        [Insert]
        void Insert([Inject] IMenuCardDal dal)
        {
            using (BypassPropertyChecks)
            {
                // FoodImgBranchId, FoodImgId and LastChanged are left out of the new DTO; they are
                // taken from the DTO after the DAL call.
                var data = new MenuCardDto
                {
                    MenuCardId = MenuCardId,
                    ParentMenuCardId = ParentMenuCardId,
                    MenuItemCode = MenuItemCode,
                    MenuCardDescript = MenuCardDescript,
                    MenuCardDescriptShort = MenuCardDescriptShort,
                    Price = Price,
                    Price2 = Price2,
                    IsSubmenu = IsSubmenu,
                    LevelNo = LevelNo,
                    IsSoldOut = IsSoldOut,
                    IsSpecial = IsSpecial,
                    IsActive = IsActive,
                    Ord = Ord,
                    KitchenId = KitchenId,
                    FoodImg = FoodImg,
                    ImageName = ImageName,
                    CreatedBy = CreatedBy
                };
                // The values read back below come from this same DTO instance, so they change only
                // if the DAL writes generated values into it.
                dal.Insert(data);
                FoodImgBranchId = data.FoodImgBranchId;
                FoodImgId = data.FoodImgId;
                // For example, a card created with MenuCardId 0 takes whatever id the DAL stored
                // in data.MenuCardId, and later saves go to Update.
                MenuCardId = data.MenuCardId;
                LastChanged = data.LastChanged;
            }
        }

        [Update]
        void Update([Inject] IMenuCardDal dal)
        {
            using (BypassPropertyChecks)
            {
                // Unlike Insert, the DTO carries the current LastChanged and both image ids, and
                // ModifiedBy instead of CreatedBy.
                MenuCardDto data = new MenuCardDto
                {
                    MenuCardId = MenuCardId,
                    ParentMenuCardId = ParentMenuCardId,
                    MenuItemCode = MenuItemCode,
                    MenuCardDescript = MenuCardDescript,
                    MenuCardDescriptShort = MenuCardDescriptShort,
                    Price = Price,
                    Price2 = Price2,
                    IsSubmenu = IsSubmenu,
                    LevelNo = LevelNo,
                    IsSoldOut = IsSoldOut,
                    IsSpecial = IsSpecial,
                    IsActive = IsActive,
                    Ord =  Ord,
                    KitchenId = KitchenId,
                    FoodImgBranchId = FoodImgBranchId,
                    FoodImgId = FoodImgId,
                    FoodImg = FoodImg,
                    ImageName = ImageName,
                    LastChanged = LastChanged,
                    ModifiedBy = ModifiedBy
                };
                dal.Update(data);
                // Only the image id and LastChanged are refreshed; the object keeps its MenuCardId
                // and FoodImgBranchId.
                FoodImgId = data.FoodImgId;
                LastChanged = data.LastChanged;
            }
        }

        /// <summary>
        /// Saving an object marked for deletion deletes it by its id.
        /// </summary>
        [DeleteSelf]
        void DeleteSelf([Inject] IMenuCardDal dal)
        {
            using (BypassPropertyChecks)
            {
                // Deletes by the object's own MenuCardId; the branch is not involved.
                dal.Delete(MenuCardId);
            }
        }

        /// <summary>
        /// This path is reached through DeleteMenuCardAsync with the branchId and the menuCardId.
        /// </summary>
        [Delete]
        void Delete(int branchId, int menuCardId, [Inject] IMenuCardDal dal)
        {
            // The branch id takes part only in choosing this handler; the DAL receives menuCardId
            // alone.
            dal.Delete(menuCardId);
        }
        #endregion
    }
}
