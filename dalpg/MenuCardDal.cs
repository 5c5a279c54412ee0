/*
 * Reads and writes menu cards on PostgreSQL and builds the JSON export of them. Every read
 * cross-joins settings for currency_symbol and left-joins food_images on the composite branch and
 * image id key; the list read puts NULL::bytea in place of the image bytes and only the
 * single-card read loads them. Insert and Update prefix their statement with the NewImage CTE,
 * which stores a non-null FoodImg under the settings branch_id and feeds the new key into the card
 * row.
 */
using System.Text.Json;

namespace GardeTro.DalPg;

/// <summary>
/// Menu cards with their food images; new images go under the settings' branch id.
/// </summary>
public class MenuCardDal(string connectionString) : PgDal(connectionString), IMenuCardDal
{
    const string Cols = "parent_menu_card_id,menu_item_code,menu_card_descript,menu_card_descript_short,"
        + "price,price2,is_submenu,level_no,is_sold_out,is_special,is_active,ord,kitchen_id";

    /// <summary>Stores @img as a new image row when it is not null (and @when holds).</summary>
    const string NewImage = "WITH i AS (INSERT INTO food_images (branch_id, food_img, image_name) "
        + "SELECT branch_id, @img, @iname FROM settings WHERE @img::bytea IS NOT NULL AND {0} "
        + "RETURNING branch_id, food_img_id) ";

    /// <summary>
    /// The img argument fills column 20 with food_img or NULL::bytea, so Map's ordinals stay the
    /// same for both reads.
    /// </summary>
    static string Select(string img) => $"SELECT menu_card_id,{Cols},food_img_branch_id,m.food_img_id,"
        + $"created_by,modified_by,last_changed,currency_symbol,{img},image_name FROM menu_cards m "
        + "CROSS JOIN settings LEFT JOIN food_images f "
        + "ON (f.branch_id, f.food_img_id) = (m.food_img_branch_id, m.food_img_id)";

    static MenuCardDto Map(NpgsqlDataReader r) => new()
    {
        MenuCardId = r.GetInt32(0),
        ParentMenuCardId = Get<int?>(r, 1),
        MenuItemCode = r.GetString(2),
        MenuCardDescript = Get<string>(r, 3),
        MenuCardDescriptShort = r.GetString(4),
        Price = r.GetDecimal(5),
        Price2 = r.GetDecimal(6),
        IsSubmenu = r.GetBoolean(7),
        LevelNo = r.GetInt32(8),
        IsSoldOut = r.GetBoolean(9),
        IsSpecial = r.GetBoolean(10),
        IsActive = r.GetBoolean(11),
        Ord = r.GetInt32(12),
        KitchenId = r.GetInt32(13),
        FoodImgBranchId = Get<int?>(r, 14),
        FoodImgId = Get<int?>(r, 15),
        CreatedBy = Get<string>(r, 16),
        ModifiedBy = Get<string>(r, 17),
        LastChanged = (byte[])r[18],
        CurrencySymbol = r.GetString(19),
        FoodImg = Get<byte[]>(r, 20),
        ImageName = Get<string>(r, 21)
    };

    static (string, object?)[] Values(MenuCardDto d) =>
    [
        .. Args(Cols, d.ParentMenuCardId, d.MenuItemCode, d.MenuCardDescript, d.MenuCardDescriptShort,
            d.Price, d.Price2, d.IsSubmenu, d.LevelNo, d.IsSoldOut, d.IsSpecial, d.IsActive, d.Ord, d.KitchenId),
        .. Args("id,img,iname,fb,fi,cb,mb,token", d.MenuCardId, d.FoodImg, d.ImageName, d.FoodImgBranchId,
            d.FoodImgId, d.CreatedBy, d.ModifiedBy, d.LastChanged)
    ];

    public List<MenuCardDto> Fetch() => Query(Select("NULL::bytea") + " ORDER BY level_no, ord, menu_card_id", Map);

    public MenuCardDto Fetch(int menuCardId) =>
        Row(Select("food_img") + " WHERE menu_card_id = @id", Map, ("id", menuCardId));

    /// <summary>
    /// With no image the CTE i is empty and both subqueries give null image keys; otherwise the new
    /// branch and image id come back and are written into item with the card id and token.
    /// </summary>
    public void Insert(MenuCardDto item)
    {
        (item.MenuCardId, item.FoodImgBranchId, item.FoodImgId, item.LastChanged) = Row(
            string.Format(NewImage, "true") + $"INSERT INTO menu_cards ({Cols},created_by,food_img_branch_id,"
            + $"food_img_id) VALUES (@{Cols.Replace(",", ",@")},@cb,(SELECT branch_id FROM i),"
            + "(SELECT food_img_id FROM i)) RETURNING menu_card_id, food_img_branch_id, food_img_id, last_changed",
            r => (r.GetInt32(0), Get<int?>(r, 1), Get<int?>(r, 2), (byte[])r[3]), Values(item));
    }

    public void Update(MenuCardDto item)
    {
        const string same = "EXISTS (SELECT FROM menu_cards WHERE menu_card_id = @id AND last_changed = @token)";
        // Turns each column into a pair such as price=@price, one SET entry per column in Cols.
        var sets = string.Join(",", Cols.Split(',').Select(c => $"{c}=@{c}"));
        (item.FoodImgId, item.LastChanged) = Checked(
            string.Format(NewImage, same) + $"UPDATE menu_cards SET {sets}, modified_by = @mb, "
            + "food_img_branch_id = coalesce((SELECT branch_id FROM i), @fb), "
            + $"food_img_id = coalesce((SELECT food_img_id FROM i), @fi), {NewToken} "
            + "WHERE menu_card_id = @id AND last_changed = @token RETURNING food_img_id, last_changed",
            r => (Get<int?>(r, 0), (byte[])r[1]), Values(item));
    }

    public void Delete(int menuCardId) => Execute("DELETE FROM menu_cards WHERE menu_card_id = @id", ("id", menuCardId));
}

/// <summary>
/// The menu cards as a JSON array and the export file to write it to.
/// </summary>
public class MenuCardJSONInfoDal(string connectionString) : PgDal(connectionString), IMenuCardJSONInfoDal
{
    /// <summary>
    /// Serializes the full list Fetch through a MenuCardDal on the same connection string, so the
    /// JSON has no image bytes; the path is export_folder from settings joined with menu plus
    /// .json.
    /// </summary>
    public MenuCardJSONInfoDto Fetch(string menu) => new()
    {
        JsonResult = JsonSerializer.Serialize(new MenuCardDal(ConnectionString).Fetch()),
        PathAndFile = Path.Combine(Row("SELECT export_folder FROM settings", r => r.GetString(0)), menu + ".json")
    };
}
