/*
 * Read-only snapshot of one menu card, loaded as a child of a list from a MenuCardDto that is
 * already fetched, so it makes no DAL call itself. Every value is set through a private
 * LoadProperty setter, except HasExpand, whose public setter lets callers change it after loading.
 * Fetch resets HasExpand to false on every load. Compared with MenuCardEdit it adds
 * CurrencySymbol, which comes from the DTO, and leaves out Price2, the image bytes, the image
 * name, LastChanged and the audit names.
 */
using Csla;
using GardeTro.Dal;

namespace GardeTro.Library
{
    /// <summary>
    /// No factory is declared here; an instance is produced only when a parent calls FetchChild
    /// with a MenuCardDto.
    /// </summary>
    [Serializable]
    public class MenuCardInfo : ReadOnlyBase<MenuCardInfo>
    {
        public int MenuCardId
        {
            get { return GetProperty(MenuCardIdProperty); }
            // LoadProperty is used because the object is read-only: assigning does not mark it
            // dirty or run rules.
            private set { LoadProperty(MenuCardIdProperty, value); }
        }

        public static readonly PropertyInfo<int> MenuCardIdProperty = RegisterProperty<int>(nameof(MenuCardId));

        public int? ParentMenuCardId
        {
            get { return GetProperty(ParentMenuCardIdProperty); }
            private set { LoadProperty(ParentMenuCardIdProperty, value); }
        }

        public static readonly PropertyInfo<int?> ParentMenuCardIdProperty = RegisterProperty<int?>(nameof(ParentMenuCardId));

        public string MenuItemCode
        {
            get { return GetProperty(MenuItemCodeProperty); }
            private set { LoadProperty(MenuItemCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> MenuItemCodeProperty = RegisterProperty<string>(nameof(MenuItemCode));

        public string MenuCardDescript
        {
            get { return GetProperty(MenuCardDescriptProperty); }
            private set { LoadProperty(MenuCardDescriptProperty, value); }
        }

        public static readonly PropertyInfo<string> MenuCardDescriptProperty = RegisterProperty<string>(nameof(MenuCardDescript));

        public string MenuCardDescriptShort
        {
            get { return GetProperty(MenuCardDescriptShortProperty); }
            private set { LoadProperty(MenuCardDescriptShortProperty, value); }
        }

        public static readonly PropertyInfo<string> MenuCardDescriptShortProperty = RegisterProperty<string>(nameof(MenuCardDescriptShort));

        public decimal Price
        {
            get { return GetProperty(PriceProperty); }
            private set { LoadProperty(PriceProperty, value); }
        }

        public static readonly PropertyInfo<decimal> PriceProperty = RegisterProperty<decimal>(nameof(Price));

        public bool IsSubmenu
        {
            get { return GetProperty(IsSubmenuProperty); }
            private set { LoadProperty(IsSubmenuProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsSubmenuProperty = RegisterProperty<bool>(nameof(IsSubmenu));

        public int LevelNo
        {
            get { return GetProperty(LevelNoProperty); }
            private set { LoadProperty(LevelNoProperty, value); }
        }

        public static readonly PropertyInfo<int> LevelNoProperty = RegisterProperty<int>(nameof(LevelNo));

        public bool IsSoldOut
        {
            get { return GetProperty(IsSoldOutProperty); }
            private set { LoadProperty(IsSoldOutProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsSoldOutProperty = RegisterProperty<bool>(nameof(IsSoldOut));

        public bool IsSpecial
        {
            get { return GetProperty(IsSpecialProperty); }
            private set { LoadProperty(IsSpecialProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsSpecialProperty = RegisterProperty<bool>(nameof(IsSpecial));

        public bool IsActive
        {
            get { return GetProperty(IsActiveProperty); }
            private set { LoadProperty(IsActiveProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsActiveProperty = RegisterProperty<bool>(nameof(IsActive));

        public int Ord
        {
            get { return GetProperty(OrdProperty); }
            private set { LoadProperty(OrdProperty, value); }
        }

        public static readonly PropertyInfo<int> OrdProperty = RegisterProperty<int>(nameof(Ord));

        public int KitchenId
        {
            get { return GetProperty(KitchenIdProperty); }
            private set { LoadProperty(KitchenIdProperty, value); }
        }

        public static readonly PropertyInfo<int> KitchenIdProperty = RegisterProperty<int>(nameof(KitchenId));

        public int? FoodImgBranchId
        {
            get { return GetProperty(FoodImgBranchIdProperty); }
            private set { LoadProperty(FoodImgBranchIdProperty, value); }
        }

        public static readonly PropertyInfo<int?> FoodImgBranchIdProperty = RegisterProperty<int?>(nameof(FoodImgBranchId));

        /// <summary>
        /// Only the image ids are kept; anything that needs the picture itself has to load it
        /// separately, as MenuCardEdit does.
        /// </summary>
        public int? FoodImgId
        {
            get { return GetProperty(FoodImgIdProperty); }
            private set { LoadProperty(FoodImgIdProperty, value); }
        }

        public static readonly PropertyInfo<int?> FoodImgIdProperty = RegisterProperty<int?>(nameof(FoodImgId));

        public string CurrencySymbol
        {
            get { return GetProperty(CurrencySymbolProperty); }
            private set { LoadProperty(CurrencySymbolProperty, value); }
        }

        /// <summary>
        /// Registered with a string literal rather than nameof, so the literal must stay equal to
        /// the property name for GetProperty to resolve it.
        /// </summary>
        public static readonly PropertyInfo<string> CurrencySymbolProperty = RegisterProperty<string>("CurrencySymbol");

        /// <summary>
        /// The one public setter in the class, and the only property not taken from the DTO.
        /// </summary>
        public bool HasExpand
        {
            get { return GetProperty(HasExpandProperty); }
            set { LoadProperty(HasExpandProperty, value); }
        }
        public static readonly PropertyInfo<bool> HasExpandProperty = RegisterProperty<bool>("HasExpand");

        /// <summary>
        /// Returns a string representation of the menu card.
        /// </summary>
        /// <returns>The short description of the menu card.</returns>
        public override string ToString()
        {
            return MenuCardDescriptShort;
        }
        #region Data Access

        /// <summary>
        /// The DTO is handed in by the parent's child data portal; this handler only copies fields
        /// and touches no data store.
        /// </summary>
        [FetchChild]
        void Fetch(MenuCardDto item)
        {
            MenuCardId = item.MenuCardId;
            ParentMenuCardId = item.ParentMenuCardId;
            MenuItemCode = item.MenuItemCode;
            MenuCardDescript = item.MenuCardDescript;
            MenuCardDescriptShort = item.MenuCardDescriptShort;
            Price = item.Price;
            IsSubmenu = item.IsSubmenu;
            LevelNo = item.LevelNo;
            IsSoldOut = item.IsSoldOut;
            IsSpecial = item.IsSpecial;
            IsActive = item.IsActive;
            Ord = item.Ord;
            KitchenId = item.KitchenId;
            FoodImgBranchId = item.FoodImgBranchId;
            FoodImgId = item.FoodImgId;
            CurrencySymbol = item.CurrencySymbol;
            // Every freshly loaded item starts with HasExpand false, whatever value it held
            // before.
            HasExpand = false;
        }
        #endregion

    }
}
