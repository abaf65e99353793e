/*
 * Tracks everything one player owns and controls during a level: its owned objects (loyals),
 * resources, population, upkeep, tech tree and hero bookkeeping. AddLoyal and RemoveLoyal are the
 * single entry and exit points; each one fans a loyal out into per-component caches (fog-of-war
 * registration, population providers, productions, product-to-production map, depositories), so
 * those caches only stay correct if every add is matched by a remove. Awake builds resources and
 * depository lists and applies menu saves before any loyal can register. Resource changes go
 * through AddResource, Pay and Refund, which post ResourcesChangedNotification. Relationship
 * queries are delegated to PlayerManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Assemblies.Common.Enums;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Dependencies;
using Economy;
using Entities;
using Entities.Buildings;
using Entities.Buildings.Order;
using Entities.Components;
using Entities.Units;
using Fow;
using Level.Notifications;
using Serialization;
using Services;
using Supplies;
using UI.GameMenu.Components;
using Upgrades;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(PlayerUpgradeManager))]
public class Player : APlayer
{
    [SerializeField] private string _statsGroup;
    [SerializeField] private InGameResources _resources;
    [SerializeField] [FormerlySerializedAs("TechTree")] private TechTreeConfig _techTreeConfig;
    public Difficulty Difficulty;

    [SerializeField] public int InitialGoldAmount;

    [SerializeField] public int InitialProvidedPopulation;

    [SerializeField] public int InitialWoodAmount;

    public static readonly Color NoUpkeepColor = new Color32(170, 255, 170, 255);

    public static readonly Color LowUpkeepColor = new Color32(255, 220, 100, 255);

    public static readonly Color HighUpkeepColor = new Color32(255, 150, 150, 255);

    /// <summary>
    /// Upkeep thresholds are integer percentages of _upkeepLimit, compared with &gt;= in
    /// GetCurrentUpkeepPercentage; the penalties are the fractions of gathered income that
    /// AddResource withholds at each level.
    /// </summary>
    private const int LowUpkeepPercentageThreshold = 60;

    private const float LowUpkeepPenalty = 0.25f;

    private const int HighUpkeepPercentageThreshold = 85;

    private const float HighUpkeepPenalty = 0.5f;

    public const string LoyalAddedNotification = "Player.LoyalAddedNotification";

    public const string LoyalRemovedNotification = "Player.LoyalRemovedNotification";

    public const string ResourcesChangedNotification = "Player.ResourcesChangedNotification";

    /// <summary>
    /// Hero lists hold AllowdHeroes entries. AddLoyal adds to MaintainedHeroes without duplicates
    /// and to LivingHeroes on each hero registration; RemoveLoyal removes from LivingHeroes only,
    /// so MaintainedHeroes keeps every hero that has ever registered.
    /// </summary>
    public List<HeroProduct> MaintainedHeroes = new List<HeroProduct>();

    public List<HeroProduct> ProducedHeroes = new List<HeroProduct>();

    public List<HeroProduct> LivingHeroes = new List<HeroProduct>();

    private readonly List<Loyal> _loyals = new List<Loyal>();

    /// <summary>
    /// Keyed only by Gold and Wood, both created in Awake; any other resource type is not a key, so
    /// indexing it in GetDepositories or AddDepository throws.
    /// </summary>
    private readonly Dictionary<EResourceType, List<Depository>> _depositableBuildings =
        new Dictionary<EResourceType, List<Depository>>();

    private readonly List<PopulationProvider> _populationProviders = new List<PopulationProvider>();

    private readonly List<Production> _productions = new List<Production>();

    /// <summary>
    /// Maps each product to the registered productions whose abilities can make it. Keys are never
    /// removed, so a product stays listed after its last producer leaves, with an empty list.
    /// </summary>
    private readonly Dictionary<Product, List<Production>> _productProductions =
        new Dictionary<Product, List<Production>>();

    /// <summary>
    /// Running sum of Unit.Upkeep over registered loyals, added in AddLoyal and subtracted in
    /// RemoveLoyal.
    /// </summary>
    private int _currentUpkeep;

    private int _tier = 1;

    [SerializeField] private int _upkeepLimit = 120;

    [SerializeField] public List<HeroProduct> AllowdHeroes = new List<HeroProduct>();
    /// <summary>
    /// Snapshots of heroes that are not currently alive, keyed by entity Name; AddLoyal consumes a
    /// matching snapshot and RemoveLoyal writes a fresh one.
    /// </summary>
    private List<LevelEntitySave> _savedEntities = new List<LevelEntitySave>();

    private TechTree _techTree;

    public int Tier

    {
        get { return _tier; }
        set
        {
            // Tier only ratchets upward: assigning a lower value is silently ignored, so from tier
            // 3 setting 2 leaves 3 and setting 4 gives 4.
            if (value < _tier)
            {
                return;
            }

            _tier = value;
        }
    }

    public string StatsGroup

    {
        get { return _statsGroup; }
        set { _statsGroup = value; }
    }

    public int UpkeepLimit

    {
        get { return _upkeepLimit; }
    }

    public TechTreeConfig TechTreeConfig
    {
        get { return _techTreeConfig; }
        set { _techTreeConfig = value; }
    }

    public TechTree TechTree
    {
        get
        {
            // Built lazily from the single config on first access; Start and SetTechTreeConfigs
            // replace this instance outright.
            if (_techTree == null)
            {
                _techTree = new TechTree(_techTreeConfig);
            }

            return _techTree;
        }
    }

    public void Awake()
    {
        if (GetComponent<PlayerUpgradeManager>() == null)
        {
            gameObject.AddComponent<PlayerUpgradeManager>();
        }

        // Resources are created before the save hook below runs, so the save setup sees the
        // initial gold and wood amounts already in place.
        _resources = new InGameResources(InitialGoldAmount, InitialWoodAmount);

        _depositableBuildings[EResourceType.Gold] = new List<Depository>();
        _depositableBuildings[EResourceType.Wood] = new List<Depository>();

        if (MenuContext.Default != null && MenuContext.Default.HasGameSave)
        {
            MenuContext.Default.PlayersSave.OnAwakeSetupPlayer(this);
        }

        // In skirmish, the player whose PlayerName matches the menu's active name becomes the
        // active (local) player; Start relies on this having happened.
        if (MenuContext.Default != null && MenuContext.Default.SkirmishActivePlayerName != null)
        {
            if (PlayerName == MenuContext.Default.SkirmishActivePlayerName)
            {
                Active = true;
            }
        }

        if (MenuContext.Default != null && MenuContext.Default.EntitySaves != null &&
            MenuContext.Default.SkimirshPlayerSaves == null)
        {
            // Campaign carry-over: keep only saves whose name matches an allowed hero's label,
            // then group by name and take the first, so duplicate saves for one hero collapse to
            // one entry. Skipped entirely when skirmish player saves exist.
            _savedEntities = MenuContext.Default.EntitySaves.Where(es =>
            {
                return AllowdHeroes.Any(ah => ah.Label == es.Name);
            }).GroupBy(se => se.Name).Select(se => se.First()).ToList();
        }
    }

    public void Start()
    {
        // Rebuilds the tree from the single config, discarding any tree made earlier by
        // SetTechTreeConfigs or the lazy getter; a multi-config tree therefore has to be set after
        // Start runs.
        _techTree = new TechTree(_techTreeConfig);

        if (Active)
        {
            // Only the active player gets a NotificationManager, and only if Active was set by
            // Awake or before Start.
            gameObject.AddComponent<NotificationManager>();
        }
    }

    /// <summary>
    /// Builds a tree from several configs; _techTreeConfig is left unchanged, so
    /// GetUnitsAvailableInTechTree rebuilds from the single config only if the tree field is null.
    /// </summary>
    public void SetTechTreeConfigs(params TechTreeConfig[] configs)
    {
        _techTree = new TechTree(configs);
    }

    public void SetColor(string colorName)
    {
        Color = colorName;

        // Each registered loyal is told to refresh its color after Color changes.
        foreach (var loyal in _loyals)
        {
            loyal.ColorChanged();
        }
    }

    public void AddLoyal(Loyal loyal)
    {
        // Registering the same loyal twice is a no-op, which keeps upkeep and every derived cache
        // from counting it twice.
        if (_loyals.Contains(loyal))
        {
            return;
        }

        // Units of the active player have their MicroManager disabled on registration.
        if (Active && loyal.GetComponent<MicroManager>() != null)
        {
            loyal.GetComponent<MicroManager>().enabled = false;
        }

        var heroic = loyal.GetComponent<Heroic>();
        if (heroic != null)
        {
            // A stored snapshot whose Name matches this hero is applied and then dropped from
            // _savedEntities, so it is used once; RemoveLoyal stores a new one when the hero
            // leaves.
            var save = _savedEntities.FirstOrDefault(h => h.Name == loyal.GetEntity().Name);
            if (save != null)
            {
                heroic.SetSavedEntity(save);
            }

            _savedEntities.Remove(save);

            // Matching is by product ID against the hero entity's ID, whereas the saves use entity
            // Name.
            var allowedHeroProduct = AllowdHeroes.FirstOrDefault(product => product.ID == heroic.GetEntity().ID);
            if (allowedHeroProduct != null)
            {
                if (!MaintainedHeroes.Contains(allowedHeroProduct))
                {
                    MaintainedHeroes.Add(allowedHeroProduct);
                }

                LivingHeroes.Add(allowedHeroProduct);
            }
        }

        _loyals.Add(loyal);

        // Fog-of-war registration mirrors the Deregister call in RemoveLoyal.
        var fogOfWarUnit = loyal.GetComponent<FogOfWarUnit>();
        if (fogOfWarUnit != null)
        {
            fogOfWarUnit.Register();
        }

        var provider = loyal.GetComponent<PopulationProvider>();
        if (provider != null && !_populationProviders.Contains(provider))
        {
            _populationProviders.Add(provider);
        }

        var unit = loyal.GetComponent<Unit>();
        if (unit != null)
        {
            // Upkeep is read at registration time; RemoveLoyal subtracts the value Upkeep has at
            // removal time.
            _currentUpkeep += unit.Upkeep;
        }

        var production = loyal.GetComponent<Production>();
        if (production != null && !_productions.Contains(production))
        {
            _productions.Add(production);
        }

        var abilityComponent = loyal.GetComponent<AbilityComponent>();
        // Only loyals that have a Production are scanned. Each produce-unit or produce-hero
        // ability adds this production under its product, creating the list on first use and
        // avoiding duplicates. For example, two barracks with the same produce-unit ability give
        // that product a list of both productions.
        if (production != null && abilityComponent != null)
        {
            foreach (var ability in abilityComponent.GetAbilities())
            {
                var customAbility = ability.GetAbility() as SerializableAbility;
                if (customAbility != null)
                {
                    if (customAbility.IsExecutor<ProduceUnitAbility>() ||
                        customAbility.IsExecutor<ProduceHeroAbility>())
                    {
                        // The cast assumes Data1 holds a UnitProduct for these executors; another
                        // type would throw InvalidCastException.
                        var data1 = (UnitProduct) customAbility.Data1;
                        if (!_productProductions.ContainsKey(data1))
                        {
                            _productProductions[data1] = new List<Production>();
                        }

                        if (!_productProductions[data1].Contains(production))
                        {
                            _productProductions[data1].Add(production);
                        }
                    }
                }
                // Upgrade-producing abilities are indexed the same way, keyed by their
                // UpgradeProduct.
                var customUpgradeAbility = ability.GetAbility() as SerializableAbility;
                if (customUpgradeAbility != null)
                {
                    if (customUpgradeAbility.IsExecutor<ProduceUpgradeAbility>())
                    {
                        var data1 = (UpgradeProduct)customUpgradeAbility.Data1;
                        if (!_productProductions.ContainsKey(data1))
                        {
                            _productProductions[data1] = new List<Production>();
                        }

                        if (!_productProductions[data1].Contains(production))
                        {
                            _productProductions[data1].Add(production);
                        }
                    }
                }
            }
        }

        var depository = loyal.GetComponent<Depository>();
        if (depository != null)
        {
            AddDepository(depository);
        }

        // Other components on the player object receive LoyalAdd first, then global listeners get
        // LoyalAddedNotification with the loyal as data.
        gameObject.SendMessage("LoyalAdd", loyal, SendMessageOptions.DontRequireReceiver);
        NotificationCenter.Default.PostNotification(LoyalAddedNotification, this, loyal);
    }

    public void RemoveLoyal(Loyal loyal)
    {
        // Removing a loyal that was never added does nothing, so upkeep cannot be subtracted
        // without a matching add.
        if (!_loyals.Contains(loyal))
        {
            return;
        }

        var heroic = loyal.GetComponent<Heroic>();
        if (heroic != null)
        {
            // The hero's current state is captured before it leaves, replacing any older snapshot
            // with the same name, so a later AddLoyal of that hero restores this state.
            var savedEntity = new LevelEntitySave(loyal.GetEntity());
            if (_savedEntities == null)
            {
                _savedEntities = new List<LevelEntitySave>();
            }

            _savedEntities.RemoveAll(se => se.Name == loyal.GetEntity().Name);
            _savedEntities.Add(savedEntity);

            var allowedHeroProduct = AllowdHeroes.FirstOrDefault(product => product.ID == heroic.GetEntity().ID);
            if (allowedHeroProduct != null)
            {
                // Only LivingHeroes shrinks; MaintainedHeroes keeps the hero.
                LivingHeroes.Remove(allowedHeroProduct);
            }
        }

        _loyals.Remove(loyal);

        var fogOfWarUnit = loyal.GetComponent<FogOfWarUnit>();
        if (fogOfWarUnit != null)
        {
            fogOfWarUnit.Deregister();
        }

        var provider = loyal.GetComponent<PopulationProvider>();
        if (provider != null && _populationProviders.Contains(provider))
        {
            _populationProviders.Remove(provider);
        }

        var unit = loyal.GetComponent<Unit>();
        if (unit != null)
        {
            _currentUpkeep -= unit.Upkeep;
        }

        var production = loyal.GetComponent<Production>();
        if (production != null && _productions.Contains(production))
        {
            _productions.Remove(production);
        }

        var abilityComponent = loyal.GetComponent<AbilityComponent>();
        // Reverses the indexing in AddLoyal: the production is taken out of each product list but
        // the product key stays, leaving an empty list.
        if (production != null && abilityComponent != null)
        {
            foreach (var ability in abilityComponent.GetAbilities())
            {
                var customAbility = ability.GetAbility() as SerializableAbility;
                if (customAbility != null)
                {
                    if (customAbility.IsExecutor<ProduceUnitAbility>() ||
                        customAbility.IsExecutor<ProduceHeroAbility>())
                    {
                        var data1 = (UnitProduct)customAbility.Data1;
                        if (_productProductions.ContainsKey(data1))
                        {
                            _productProductions[data1].Remove(production);
                        }
                    }
                }

                var customUpgradeAbility = ability.GetAbility() as SerializableAbility;
                if (customUpgradeAbility != null)
                {
                    if (customUpgradeAbility.IsExecutor<ProduceUpgradeAbility>())
                    {
                        var data1 = (UpgradeProduct)customUpgradeAbility.Data1;
                        if (_productProductions.ContainsKey(data1))
                        {
                            _productProductions[data1].Remove(production);
                        }
                    }
                }
            }
        }

        var depository = loyal.GetComponent<Depository>();
        if (depository != null)
        {
            RemoveDepository(depository);
        }

        // Mirrors AddLoyal: LoyalRemove to sibling components, then LoyalRemovedNotification.
        gameObject.SendMessage("LoyalRemove", loyal, SendMessageOptions.DontRequireReceiver);
        NotificationCenter.Default.PostNotification(LoyalRemovedNotification, this, loyal);
    }

    public IEnumerable<Loyal> GetLoyals()
    {
        return _loyals;
    }

    /// <summary>
    /// Lazy query over the live list, skipping destroyed loyals through Unity's null check, and
    /// yielding the component of type T.
    /// </summary>
    public IEnumerable<T> GetLoyals<T>()
    {
        return _loyals
            .Where(loyal => loyal != null && loyal.GetComponent<T>() != null)
            .Select(x => x.GetComponent<T>());
    }

    /// <summary>
    /// Same filtering as the generic overload but with a runtime type, materialised into a list.
    /// </summary>
    public List<Component> GetLoyals(Type loyalType)
    {
        return _loyals
            .Where(loyal => loyal != null && loyal.GetComponent(loyalType) != null)
            .Select(x => x.GetComponent(loyalType))
            .ToList();
    }

    /// <summary>
    /// Finds loyals by the type of object the product creates, not by product identity.
    /// </summary>
    public List<Component> GetLoyals(Product product)
    {
        return GetLoyals(product.GetTypeOfCreatedObjects());
    }

    /// <summary>
    /// Living campaign heroes are snapshotted first; stored snapshots are then added only for names
    /// not already present, so a living hero's current state wins over an older snapshot of the
    /// same name.
    /// </summary>
    public List<LevelEntitySave> GetSavedEntities()
    {
        var list = new List<LevelEntitySave>();
        list.AddRange(GetLoyals<Heroic>().Where(x => x.HeroicType == HeriocType.Campaign)
            .Select(h => new LevelEntitySave(h.GetComponent<Entity>())).ToList());
        foreach (var savedEntity in _savedEntities)
        {
            if (list.Any(ch => ch.Name == savedEntity.Name))
            {
                continue;
            }

            list.Add(savedEntity);
        }

        return list;
    }

    public void SetSavedEntities(List<LevelEntitySave> savedEntities)
    {
        // Replaces the snapshots wholesale; null leaves the list empty.
        _savedEntities.Clear();
        if (savedEntities != null)
        {
            _savedEntities.AddRange(savedEntities);
        }
    }


    public IEnumerable<Building> GetBuildings()
    {
        return _loyals
            .Where(building => building.GetComponent<Building>() != null)
            .Select(building => building.GetComponent<Building>())
            .ToList();
    }

    public IEnumerable<Building> GetBuildings(DependencyTag dependencyTag)
    {
        if (TechTree == null)
        {
            throw new Exception("There is no tech tree");
        }

        // Looks up tech-tree nodes for the tag and returns the buildings for the product of the
        // first node, or an empty list if there are none.
        var nodes = TechTree.GetNodes(dependencyTag);

        foreach (var node in nodes)
        {
            return GetBuildings(node.Product);
        }

        return new List<Building>();
    }

    public IEnumerable<Building> GetBuildings(Product product)
    {
        if (TechTree == null)
        {
            throw new Exception("There is no tech tree");
        }

        return GetBuildings(product.ID);
    }

    public IEnumerable<Building> GetBuildings(string id)
    {
        // Lazy query matching on Building.ID.
        return _loyals
            .Where(building => building.GetComponent<Building>() != null &&
                               building.GetComponent<Building>().ID == id)
            .Select(building => building.GetComponent<Building>());
    }

    public IEnumerable<Product> GetAvailableProducts()
    {
        // Includes products whose producer lists are now empty, because keys are never removed.
        return _productProductions.Keys;
    }

    public List<Production> GetProductionsForProduct(Product product)
    {
        // Unknown products yield a new empty list that is not stored in the map.
        return _productProductions.ContainsKey(product) ? _productProductions[product] : new List<Production>();
    }

    public bool IsProductInProduction(Product product)
    {
        List<Production> productions = _productProductions.ContainsKey(product) ? _productProductions[product] : null;

        // True only if at least one registered production currently has this product queued or in
        // progress.
        return productions != null && productions.Any(p => p.IsQueuedOrProcessing(product));
    }

    public List<Depository> GetDepositories(EResourceType resourceType)
    {
        return _depositableBuildings[resourceType];
    }

    private void AddDepository(Depository depositoryBuilding)
    {
        // A depository is listed under every resource it accepts, once per type.
        foreach (var resourceType in depositoryBuilding.GetDepositableResources())
        {
            if (!_depositableBuildings[resourceType].Contains(depositoryBuilding))
            {
                _depositableBuildings[resourceType].Add(depositoryBuilding);
            }
        }
    }

    private void RemoveDepository(Depository depositoryBuilding)
    {
        // Removal sweeps every key, so it works without asking the depository which resources it
        // accepts.
        foreach (var resourceType in _depositableBuildings.Keys)
        {
            _depositableBuildings[resourceType].Remove(depositoryBuilding);
        }
    }

    public void AddAllowedHero(HeroProduct heroProduct)
    {
        if (!AllowdHeroes.Contains(heroProduct))
        {
            AllowdHeroes.Add(heroProduct);

            // Each existing hero producer reloads its produce abilities with this player, and its
            // Production is indexed under the new hero so GetProductionsForProduct sees it right
            // away. Nothing happens if the hero is already allowed.
            foreach (var heroProducer in GetLoyals<HeroProduction>())
            {
                heroProducer.ReloadProduceAbilities(this);

                if (!_productProductions.ContainsKey(heroProduct))
                {
                    _productProductions[heroProduct] = new List<Production>();
                }

                var heroProduceProduction = heroProducer.GetComponent<Production>();
                if (!_productProductions[heroProduct].Contains(heroProduceProduction))
                {
                    _productProductions[heroProduct].Add(heroProduceProduction);
                }
            }
        }
    }

    public InGameResources GetResources()
    {
        return _resources;
    }

    public int GetResourceStat(EResourceType type)
    {
        return _resources[type];
    }

    public int AddResource(EResourceType type, int amount, out UpkeepLevel upkeepLevel)
    {
        int upkeepPenalty = 0;

        // The upkeep level is also returned to the caller through the out parameter.
        GetCurrentUpkeepPercentage(out upkeepLevel);

        switch (upkeepLevel)
        {
            case UpkeepLevel.None:
                break;

            case UpkeepLevel.Low:
                // The penalty is based on the raw amount, before the difficulty bonus. Example: 20
                // gold at Low upkeep gives a penalty of 5; on Medium the amount becomes
                // CeilToInt(20 × 1.3) = 26, so 21 is credited and 5 is returned.
                upkeepPenalty = Mathf.RoundToInt(amount * LowUpkeepPenalty);
                break;

            case UpkeepLevel.High:
                upkeepPenalty = Mathf.RoundToInt(amount * HighUpkeepPenalty);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // Easy and any unlisted difficulty leave the amount unchanged; Medium and Hard scale it
        // up, rounding up.
        switch (Difficulty)
        {
            case global::Difficulty.Easy:
                break;
            case global::Difficulty.Medium:
                amount = Mathf.CeilToInt(amount * 1.3f);
                break;
            case global::Difficulty.Hard:
                amount = Mathf.CeilToInt(amount * 1.6f);
                break;
        }
        _resources[type] += amount - upkeepPenalty;

        NotificationCenter.Default.PostNotification(ResourcesChangedNotification, this);

        return upkeepPenalty;
    }

    public bool Pay(InGameResources price)
    {
        // Payment is all-or-nothing: resources are deducted only if every component of the price
        // is covered, and false means nothing changed.
        if (HasEnoughResources(price))
        {
            _resources -= price;
            NotificationCenter.Default.PostNotification(ResourcesChangedNotification, this);

            return true;
        }

        return false;
    }

    public void Refund(InGameResources price)
    {
        // No validation: any price is added back as given.
        _resources += price;
        NotificationCenter.Default.PostNotification(ResourcesChangedNotification, this);
    }

    public bool HasEnoughResources(InGameResources price)
    {
        return _resources >= price;
    }

    public int GetProvidedPopulation()
    {
        // The sum of all providers plus the starting amount, clamped to 0 through _upkeepLimit;
        // with a limit of 120, providers giving 100 plus an initial 30 report 120.
        var gathered = _populationProviders.Sum(provider => provider.GetProvidedPopulation())
                       + InitialProvidedPopulation;
        return Mathf.Clamp(gathered, 0, _upkeepLimit);
    }

    public int GetUsedPopulation()
    {
        // Counts the upkeep of registered units plus each registered production's UpKeep.
        return _currentUpkeep + _productions.Sum(production => production.UpKeep);
    }

    public bool HasReachedPopulationCap()
    {
        // Equality works as a cap test only because GetProvidedPopulation clamps to _upkeepLimit
        // and never returns more.
        return GetProvidedPopulation() == _upkeepLimit;
    }

    public int GetAvailablePopulation()
    {
        // Can be negative when used population exceeds provided, for example after providers are
        // removed.
        return GetProvidedPopulation() - GetUsedPopulation();
    }

    public bool HasPopulationCapacity(int requestedUnitCapacity)
    {
        return GetAvailablePopulation() >= requestedUnitCapacity;
    }

    public int GetCurrentUpkeepPercentage(out UpkeepLevel upkeepLevel)
    {
        upkeepLevel = UpkeepLevel.None;
        // A zero limit yields 0% and level None, which avoids division by zero.
        if (_upkeepLimit == 0)
        {
            return 0;
        }

        // Integer division truncates: 75 upkeep of 120 gives 62, which is Low (60 ≤ 62 < 85); 102
        // of 120 gives exactly 85, which is High.
        var percentage = 100 * _currentUpkeep / _upkeepLimit;
        if (percentage >= HighUpkeepPercentageThreshold)
        {
            upkeepLevel = UpkeepLevel.High;
        }
        else if (percentage >= LowUpkeepPercentageThreshold)
        {
            upkeepLevel = UpkeepLevel.Low;
        }

        return percentage;
    }

    public List<UnitProduct> GetUnitsAvailableInTechTree()
    {
        // Without a config there is no tree to query, so the result is an empty list.
        if (_techTreeConfig == null)
        {
            return new List<UnitProduct>();
        }

        if (_techTree == null)
        {
            _techTree = new TechTree(_techTreeConfig);
        }

        // Keeps unit nodes that are available together with all their parent nodes.
        return _techTree.GetNodes<UnitProduct>()
            .Where(x => _techTree.IsAvailableIncludingParents(x))
            .Select(x => x.Product as UnitProduct)
            .ToList();
    }

    public void ResetResources(int gold, int wood)
    {
        // Sets the amounts directly; unlike Pay, Refund and AddResource, no
        // ResourcesChangedNotification is posted.
        _resources[EResourceType.Gold] = gold;
        _resources[EResourceType.Wood] = wood;
    }

    public override Relation EvaluateRelationship(ILoyal loyal)
    {
        // Resolves the other side's Player component from the loyal's owning player object and
        // lets PlayerManager decide the relation.
        return PlayerManager.Default.GetRelationBetween(this, loyal.GetPlayer().GetGameObject().GetComponent<Player>());
    }

    public override bool IsOwnedOrAlly(IPlayer player)
    {
        // A null player counts as neither owned, allied nor hostile.
        if (player == null)
        {
            return false;
        }

        return PlayerManager.Default.IsOwnedOrAlly(this, player.GetGameObject().GetComponent<Player>());
    }

    public override bool IsAlly(IPlayer player)
    {
        if (player == null)
        {
            return false;
        }

        return PlayerManager.Default.IsAlly(this, player.GetGameObject().GetComponent<Player>());
    }

    public override bool IsHostile(IPlayer player)
    {
        if (player == null)
        {
            return false;
        }

        return PlayerManager.Default.IsHostile(this, player.GetGameObject().GetComponent<Player>());
    }
}
