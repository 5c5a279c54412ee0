/*
 * Read-only menu entry loaded as a child of MenuList from one MenuDto row. It holds the entry's
 * id, parent id, title, link, icon, submenu flag, level and order. It also holds an expand flag
 * that MenuList.HasExpand reads.
 */
using Csla;
using GardeTro.Dal.Security;

namespace GardeTro.Library.Security;

[Serializable]
public class MenuInfo : ReadOnlyBase<MenuInfo>
{

    #region Properties

    /// <summary>
    /// Properties are registered by name as nullable strings, so a row with missing text loads as
    /// null.
    /// </summary>
    public static readonly PropertyInfo<string?> MenuIdProperty = RegisterProperty<string?>(nameof(MenuId));
    public string? MenuId
    {
        get => GetProperty(MenuIdProperty);
        private set => LoadProperty(MenuIdProperty, value);
    }


    public static readonly PropertyInfo<string?> MenuParentIdProperty =
        RegisterProperty<string?>(nameof(MenuParentId));
    public string? MenuParentId
    {
        get => GetProperty(MenuParentIdProperty);
        private set => LoadProperty(MenuParentIdProperty, value);
    }


    public static readonly PropertyInfo<string?> MenuTitleProperty = RegisterProperty<string?>(nameof(MenuTitle));
    public string? MenuTitle
    {
        get => GetProperty(MenuTitleProperty);
        private set => LoadProperty(MenuTitleProperty, value);
    }


    public static readonly PropertyInfo<string?> LinkUrlProperty = RegisterProperty<string?>(nameof(LinkUrl));
    public string? LinkUrl
    {
        get => GetProperty(LinkUrlProperty);
        private set => LoadProperty(LinkUrlProperty, value);
    }


    public static readonly PropertyInfo<string?> IconNameProperty = RegisterProperty<string?>(nameof(IconName));
    public string? IconName
    {
        get => GetProperty(IconNameProperty);
        private set => LoadProperty(IconNameProperty, value);
    }

    public static readonly PropertyInfo<bool> IsSubmenuProperty = RegisterProperty<bool>(nameof(IsSubmenu));
    public bool IsSubmenu
    {
        get => GetProperty(IsSubmenuProperty);
        private set => LoadProperty(IsSubmenuProperty, value);
    }

    public static readonly PropertyInfo<bool> HasExpandProperty = RegisterProperty<bool>(nameof(HasExpand));
    /// <summary>
    /// Unlike the other properties this setter is public, so callers can change the flag after
    /// load. LoadProperty still bypasses rules and change tracking.
    /// </summary>
    public bool HasExpand
    {
        get => GetProperty(HasExpandProperty);
        set => LoadProperty(HasExpandProperty, value);
    }

    public static readonly PropertyInfo<int> MenuLevelProperty = RegisterProperty<int>(nameof(MenuLevel));
    public int MenuLevel
    {
        get => GetProperty(MenuLevelProperty);
        private set => LoadProperty(MenuLevelProperty, value);
    }

    public static readonly PropertyInfo<int> OrdProperty = RegisterProperty<int>(nameof(Ord));
    public int Ord
    {
        get => GetProperty(OrdProperty);
        private set => LoadProperty(OrdProperty, value);
    }

    #endregion

    #region Factory Methods

    /// <summary>
    /// Returns MenuTitle, which can be null for an entry loaded without a title.
    /// </summary>
    public override string ToString()
    {
        return this.MenuTitle;
    }

    /// <summary>
    /// Called by the child data portal from MenuList.Fetch, once per DTO. Every value is copied
    /// directly except HasExpand, which always starts false whatever the row holds.
    /// </summary>
    [FetchChild]
    void Fetch(MenuDto item)
    {
        MenuId = item.MenuId;
        MenuParentId = item.MenuParentId;
        MenuTitle = item.MenuTitle;
        LinkUrl = item.LinkUrl;
        IconName = item.IconName;
        IsSubmenu = item.IsSubmenu;
        MenuLevel = item.MenuLevel;
        Ord = item.Ord;
        HasExpand = false;

    }

    #endregion
}
