/*
 * Tests the menu card objects end to end through the portals. It covers a new card's
 * required-field rules, inserting and updating a card with its image, and the LastChanged token
 * that refuses stale updates. It also covers both ways of deleting a card and the JSON export of
 * all cards.
 */
using System.Data;
using System.Text.Json;
using GardeTro.Library;

namespace GardeTro.Tests;

public class MenuCardTests : LibraryTest
{
    /// <summary>
    /// Builds an unsaved card with every field the card's rules need, plus a price and a creator.
    /// Callers decide when to save it.
    /// </summary>
    async Task<MenuCardEdit> NewCardAsync(string code)
    {
        var card = await MenuCardEdit.NewMenuCardAsync(1, Portal<MenuCardEdit>());
        card.MenuItemCode = code;
        card.MenuCardDescriptShort = "Soup " + code;
        card.Price = 4.5m;
        card.CreatedBy = "admin";
        return card;
    }

    [Fact]
    public async Task NewCardIsInvalidUntilItsRequiredFieldsAreSet()
    {
        var card = await MenuCardEdit.NewMenuCardAsync(1, Portal<MenuCardEdit>());
        Assert.True(card.IsNew);
        // A fresh card breaks exactly two rules. The next lines show that setting MenuItemCode
        // alone leaves it invalid and that also setting MenuCardDescriptShort makes it valid, so
        // those are the two rules.
        Assert.False(card.IsValid);
        Assert.Equal(2, card.BrokenRulesCollection.ErrorCount);
        card.MenuItemCode = "X1";
        Assert.False(card.IsValid);
        card.MenuCardDescriptShort = "Soup";
        Assert.True(card.IsValid);
        // A card from NewMenuCardEdit with a second argument of 0 must fail to save. The test
        // accepts any exception type.
        var blank = MenuCardEdit.NewMenuCardEdit(1, 0, Portal<MenuCardEdit>());
        await Assert.ThrowsAnyAsync<Exception>(() => blank.SaveAsync());
    }

    [Fact]
    public async Task SavedCardComesBackInTheListAndUpdatesWithItsToken()
    {
        var card = await NewCardAsync(Unique("C"));
        // An image is set before the first save because the asserts below expect the insert to
        // assign FoodImgId and FoodImgBranchId.
        card.FoodImg = [1, 2, 3];
        card = await card.SaveAsync();
        Assert.False(card.IsNew);
        Assert.True(card.MenuCardId > 0);
        Assert.NotNull(card.FoodImgId);
        Assert.NotNull(card.FoodImgBranchId);

        var list = await MenuCardList.GetMenuCardListAsync(1, Portal<MenuCardList>());
        var info = Assert.Single(list, i => i.MenuCardId == card.MenuCardId);
        // A list item's ToString gives the card's short description.
        Assert.Equal(card.MenuCardDescriptShort, info.ToString());
        Assert.False(string.IsNullOrEmpty(info.CurrencySymbol));
        Assert.False(list.HasExpand(card.MenuCardId));

        // The old token and image id are kept so the next save can be checked: an update must
        // issue a new LastChanged, and a replaced image gets a new id rather than reusing the old
        // one.
        var token = card.LastChanged;
        var firstImage = card.FoodImgId;
        card.Price = 6m;
        card.FoodImg = [4, 5];
        card = await card.SaveAsync();
        Assert.NotEqual(token, card.LastChanged);
        Assert.NotEqual(firstImage, card.FoodImgId);
        // This save only works because the previous save's result, carrying the new token, was
        // assigned back to card. Its own result is dropped because the fetch below reads from the
        // store.
        card.Price2 = 7m;
        await card.SaveAsync();

        var fetched = MenuCardEdit.GetMenuCard(1, card.MenuCardId, Portal<MenuCardEdit>());
        Assert.Equal(6m, fetched.Price);
        Assert.Equal(7m, fetched.Price2);
        Assert.Equal(new byte[] { 4, 5 }, fetched.FoodImg);
        // A card just fetched from the store is not dirty.
        Assert.False(fetched.IsDirty);
    }

    [Fact]
    public async Task UpdateWithAStaleTokenIsRefused()
    {
        var saved = await (await NewCardAsync(Unique("S"))).SaveAsync();
        // Both copies read the same token. Once first saves, second's token is stale, so its
        // update throws DBConcurrencyException and the stored price stays at 1.
        var first = await MenuCardEdit.GetMenuCardAsync(1, saved.MenuCardId, Portal<MenuCardEdit>());
        var second = await MenuCardEdit.GetMenuCardAsync(1, saved.MenuCardId, Portal<MenuCardEdit>());
        first.Price = 1m;
        await first.SaveAsync();
        second.Price = 2m;
        await Assert.ThrowsAsync<DBConcurrencyException>(() => second.SaveAsync());
        var stored = await MenuCardEdit.GetMenuCardAsync(1, saved.MenuCardId, Portal<MenuCardEdit>());
        Assert.Equal(1m, stored.Price);
    }

    [Fact]
    public async Task DeletedCardsLeaveTheList()
    {
        var byDelete = await (await NewCardAsync(Unique("D"))).SaveAsync();
        var byFactory = await (await NewCardAsync(Unique("F"))).SaveAsync();
        // Covers both delete paths: marking the object deleted and then saving it, and the static
        // factory that deletes by id.
        byDelete.Delete();
        await byDelete.SaveAsync();
        await MenuCardEdit.DeleteMenuCardAsync(1, byFactory.MenuCardId, Portal<MenuCardEdit>());
        var ids = (await MenuCardList.GetMenuCardListAsync(1, Portal<MenuCardList>())).Select(i => i.MenuCardId);
        Assert.DoesNotContain(byDelete.MenuCardId, ids);
        Assert.DoesNotContain(byFactory.MenuCardId, ids);
    }

    [Fact]
    public async Task JsonExportHoldsTheCardsAndTheMenusFile()
    {
        var card = await (await NewCardAsync(Unique("J"))).SaveAsync();
        // The export name "lunch" becomes the file lunch.json. The body must parse as a JSON array
        // and mention the saved card's code.
        var json = await MenuCardJSONInfo.GetMenuCardJSONAsync("lunch", Portal<MenuCardJSONInfo>());
        Assert.EndsWith("lunch.json", json.PathAndFile);
        using var doc = JsonDocument.Parse(json.JsonResult);
        Assert.Equal(JsonValueKind.Array, doc.RootElement.ValueKind);
        Assert.Contains(card.MenuItemCode, json.JsonResult);
    }
}
