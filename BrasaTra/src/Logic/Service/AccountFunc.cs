/*
 * Extends the platform's account logic with store-key handling. It may add a domain key and, when
 * the Store setting is 1, writes a final "ewis" segment as "ewis2" going to the store and turns it
 * back on the way in. GetStoreKey builds keys, IsThemaBought checks purchases under both
 * spellings, GetThemaFromStoreKey rebuilds keys to find a topic, and UnlockStorePurches records
 * store purchases locally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;

namespace BrasaTra.Logic.Service;

public class AccountFunc : Lernplattform.Logic.AccountFunc
{



    public override async Task<bool> IsThemaBought(Thema thema)
    {
        // The key is built through whichever IAccountFunc the service registry holds, not by
        // calling GetStoreKey directly.
        var storeKey = BasisFunc.Service<IAccountFunc>().GetStoreKey(thema);

        // wenn das Thema kostenlos ist oder die InAppId leer ist gilt das thema als gekauft
        var result = thema.AppKostenlos || string.IsNullOrWhiteSpace(thema.InAppId) ||

            // prüfen ob das Produckt gekauft ist
            await BasisFunc.Service<IProduktAccess>().IsThemaBought(thema, storeKey);


        // prüfen ob das Produkt unter dem zurückgewandelten Schlüssel gekauft ist
        return result || await BasisFunc.Service<IProduktAccess>().IsThemaBought(thema, CorrectKey(storeKey,false));

    }

    public override string GetStoreKey(Thema thema)
    {
        var dictKey = Context.GetApplicationInfo<Dictionary<string, string>>(x => x.GebietKeys);
        var key = Context.GetApplicationInfo<string>(x => x.BundleIdentifier);

        // The domain key goes in only when GebietKeys has the topic's Gebiet_id and AddGebietsKey
        // is set. With Store 1, bundle "app", domain key "g" and InAppId "ewis", the result is
        // "app.g.ewis2".
        if (dictKey?.TryGetValue(thema.Gebiet_id, out var gebietkey) == true)
        {
            if (Context.GetApplicationInfo<bool>(x => x.AddGebietsKey))
            {


                return CorrectKey(key + "." + gebietkey + "." + thema.InAppId, true);
            }
        }

        return CorrectKey(key + "." + thema.InAppId, true);

    }

    public override async Task<string> GetThemaFromStoreKey(string storeKey)
    {

        // The last segment narrows the candidates, and a topic counts only if its rebuilt key
        // matches exactly. No match gives an empty string.
        var strKeyAppId = storeKey.Split('.').Last();

        var themen = await BasisFunc.Service<IGeneralAccess>().GetTableWhere<Thema>(x => strKeyAppId == x.InAppId);

        for (int i = 0; i < themen.Count; i++)
        {
            if (GetStoreKey(themen[i]) == storeKey)
            {
                return themen[i].obj_id;
            }
        }

        return string.Empty;
    }

    public override async Task UnlockStorePurches(bool setSyncFlag = false)
    {

        var storeItems = await BasisFunc.Service<IStoreFunc>().GetPurchasedInAppItems();

        foreach (var item in storeItems)
        {
            // IsSynced is the inverse of setSyncFlag.
            await BasisFunc.Service<IGeneralAccess>().Insert<Produkte>(new Produkte
            {
                StoreKey = CorrectKey(item, false),
                Gekauft = true,
                IsSynced = !setSyncFlag,
            });
        }

    }

    private string CorrectKey(string key, bool toStore)
    {
        // Under any other Store setting, keys pass through unchanged both ways.
        if (Context.GetApplicationInfo<int>(x => x.Store) != 1)
        {
            return key;
        }

        var last = key.Split('.').Last();

        if (toStore)
        {
            if (last != "ewis")
            {
                return key;
            }

            // Replace changes every "ewis" in the key, so "a.ewis" becomes "a.ewis2".
            return key.Replace("ewis", "ewis2");
        }


        if (last != "ewis2")
        {
            return key;
        }

        return key.Replace("ewis2", "ewis");



    }

}
