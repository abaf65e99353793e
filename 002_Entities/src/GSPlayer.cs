/*
 * A player for the turn-based mode that holds a resource wallet and lists of loyal objects and
 * population providers, and answers ownership questions. Awake makes sure a PlayerUpgradeManager
 * exists and builds the wallet from the initial gold and wood. Pay checks HasEnoughResources
 * before subtracting, so a failed payment changes nothing, and Refund adds a price back. Available
 * population is the providers' total, clamped to the upkeep limit, minus current upkeep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Economy;
using Entities.Components;
using JetBrains.Annotations;
using Supplies;
using Upgrades;
using UnityEngine;
using Object = System.Object;

public class GSPlayer : APlayer
{
    public Race Race = Race.Order;
    [SerializeField] private InGameResources _resources;

    [SerializeField] public int InitialGoldAmount;
    [SerializeField] public int InitialWoodAmount;
    [SerializeField] private int _upkeepLimit = 120;
    private int _currentUpkeep = 0;

    private readonly List<GS.GSLoyal> _loyals = new List<GS.GSLoyal>();

    private readonly List<GS.GSPopulationProvider> _populationProviders = new List<GS.GSPopulationProvider>();

    /// <summary>
    /// Declared with new, so it hides the base member: code holding an APlayer reference reads the
    /// base class's UpkeepLimit, not this field.
    /// </summary>
    public new int UpkeepLimit => _upkeepLimit;

    public void Awake()
    {
        if (GetComponent<PlayerUpgradeManager>() == null)
        {
            gameObject.AddComponent<PlayerUpgradeManager>();
        }

        // The initial amounts are read once, here; later changes go through AddResource, Pay,
        // Refund or ResetResources.
        _resources = new InGameResources(InitialGoldAmount, InitialWoodAmount);
    }

    public void AddLoyal(GS.GSLoyal loyal)
    {
        // Duplicates are ignored, so each loyal appears at most once.
        if (_loyals.Contains(loyal))
        {
            return;
        }

        _loyals.Add(loyal);
    }

    public void RemoveLoyal(GS.GSLoyal loyal)
    {
        if (!_loyals.Contains(loyal))
        {
            return;
        }

        _loyals.Remove(loyal);
    }

    public IEnumerable<GS.GSLoyal> GetLoyals()
    {
        return _loyals;
    }

    public IEnumerable<T> GetLoyals<T>()
    {
        // Destroyed or null entries and loyals lacking a T are skipped. The query is deferred, so
        // it reflects the list at the time it is enumerated.
        return _loyals.Where(loyal => loyal != null && loyal.GetComponent<T>() != null).Select(x => x.GetComponent<T>());
    }

    public List<Component> GetLoyals(Type loyalType)
    {
        return _loyals.Where(loyal => loyal != null && loyal.GetComponent(loyalType) != null).Select(x => x.GetComponent(loyalType)).ToList();
    }

    public List<Component> GetLoyals(Configuration.Product.Product product)
    {
        return GetLoyals(product.GetTypeOfCreatedObjects());
    }

    public InGameResources GetResources()
    {
        return _resources;
    }

    public int GetResourceStat(EResourceType type)
    {
        return _resources[type];
    }

    public void AddResource(EResourceType type, int amount)
    {
        _resources[type] += amount;
    }

    public bool Pay(InGameResources price)
    {
        if (HasEnoughResources(price))
        {
            _resources -= price;
            return true;
        }

        return false;
    }

    public void Refund(InGameResources price)
    {
        _resources += price;
    }

    public bool HasEnoughResources(InGameResources price)
    {
        return _resources >= price;
    }

    public int GetProvidedPopulation()
    {
        var value = _populationProviders.Sum(provider => provider.GetProvidedPopulation());
        // Providers giving 50 and 100 sum to 150, which clamps to the default limit of 120; a
        // negative sum clamps to 0.
        return Mathf.Clamp(value, 0, _upkeepLimit);
    }

    public int GetUsedPopulation()
    {
        return _currentUpkeep;
    }
    
    public bool HasReachedPopulationCap()
    {
        // Because of the clamp, this is true whenever the raw provider sum is at or above the
        // limit.
        return GetProvidedPopulation() == _upkeepLimit;
    }

    public int GetAvailablePopulation()
    {
        // For example, 120 provided with 30 used leaves 90.
        return GetProvidedPopulation() - GetUsedPopulation();
    }

    public bool HasPopulationCapacity(int requestedUnitCapacity)
    {
        // A request equal to the available amount passes.
        return GetAvailablePopulation() >= requestedUnitCapacity;
    }

    public void ResetResources(int gold, int wood)
    {
        _resources[EResourceType.Gold] = gold;
        _resources[EResourceType.Wood] = wood;
    }

    // The turn-based prototype keeps no relation table: a player owns its own loyals and is
    // hostile to every other player.
    public override Relation EvaluateRelationship(ILoyal loyal)
    {
        return loyal != null && ReferenceEquals(loyal.GetPlayer(), this) ? Relation.Owned : Relation.Enemy;
    }

    public override bool IsOwnedOrAlly(IPlayer player)
    {
        return ReferenceEquals(player, this);
    }

    public override bool IsAlly(IPlayer player)
    {
        return false;
    }

    public override bool IsHostile(IPlayer player)
    {
        return player != null && !ReferenceEquals(player, this);
    }
}
