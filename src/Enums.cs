/*
 * The game's small enumerations and two constant classes, each with the values its users name.
 * Where the number is saved, sent or cast from a meta/server value, the comment says what sets it;
 * where two spellings of one value are in use, both are here with the same number.
 */
using System;

/// <summary>Passed to Text.Get to pick the singular or plural form of a string.</summary>
public enum TextSubjectVerbAgreement
{
	SINGULAR,
	PLURAL
}

/// <summary>
/// Kind of error popup. BH6ErrorPopupHandler checks NotEnoughCoinsError and ErrorPopupHandler COINS;
/// both mean the same as NotEnoughCoins. NORMAL is OtherErrors.
/// </summary>
public enum ErrorType
{
	OtherErrors,
	NORMAL = OtherErrors,
	NotEnoughCoins,
	NotEnoughCoinsError = NotEnoughCoins,
	COINS = NotEnoughCoins,
	ERR_UPDATE
}

/// <summary>Direction a scroll list lays out its items.</summary>
public enum ListType
{
	Horizontal,
	ListType_Horizontal = Horizontal,
	Vertical
}

/// <summary>Options of SoundService.Play, combined with | and tested with &amp;.</summary>
[Flags]
public enum SoundOpt
{
	None = 0,
	DontCare = None,
	IsBGM = 1,
	Loop = 2,
	eSND_OPT_LOOP = Loop,
	LOOP_BGM = IsBGM | Loop,
	IsDLC = 4,
	FadeOut = 8
}

/// <summary>Language of the text tables; the order is that of Text.getTextLanguageFromISOCode.</summary>
public enum TextLanguage
{
	ENGLISH,
	JAPANESE,
	KOREAN,
	TRADITIONALCHINESE,
	SIMPLIFIEDCHINESE,
	FRENCH,
	ITALIAN,
	GERMAN,
	SPANISH,
	PORTUGUESE,
	RUSSIAN
}

/// <summary>The player's chosen language, saved as an int in the game state ("playerGameLanguage").</summary>
public enum GameLanguage
{
	ENGLISH,
	FRENCH,
	ITALIAN,
	GERMAN,
	SPANISH,
	PORTUGUESE,
	RUSSIAN
}

/// <summary>
/// What the player knows of a unit (codex), saved as an int per unit. GetPlayerUnitKnowledge gives
/// Unknown for a unit never met, which the codex names Undiscovered: one value. Seen and Possess
/// keep the numbers saves hold.
/// </summary>
public enum UnitKnowledgeType
{
	Unknown,
	Undiscovered = Unknown,
	Seen = 2,
	Possess
}

/// <summary>Which pages the shop popup opens with.</summary>
public enum ShopState
{
	ShopStateMain,
	ShopStateIAP,
	ShopStateIAPOnly,
	ShopStateBundle,
	ShopStateBundleOnly,
	ShopStateHeroPower,
	ShopStateInBattle
}

/// <summary>When an enemy skill is checked: on its attack turn, or by its remaining HP.</summary>
public enum SkillTrigger
{
	AttackSequence,
	CurrentHP
}

/// <summary>
/// The heroes, by the hero ID that BattleData.heroID holds; CharacterMeshController indexes its
/// model table with it (0 is no hero).
/// </summary>
public enum Hero
{
	Hiro = 1,
	HoneyLemon,
	Fred,
	GoGoTamago,
	WasabiNoGinger,
	Baymax
}

/// <summary>What a shop confirmation popup asks the player to buy.</summary>
public enum ShopConfirmationType
{
	Energy,
	InventoryCapacity,
	FriendCapacity,
	HeroPower,
	ResearchPoint,
	Bundle,
	IAP,
	IAPSubscription,
	HeroPowerAndIAPSubscription,
	PURCHASE_IAP,
	PURCHASE_IAP_FOR_SUBSCRIPTION,
	PURCHASE_IAP_FOR_HERO_POWER,
	PURCHASE_IAP_FOR_HEROPOWER_SUBSCRIPTION
}

/// <summary>The two gacha pages, numbered as the gacha table's GachaDataID (1 social, 2 premium).</summary>
public enum GachaType
{
	GachaTypeSocial = 1,
	GachaTypePremium = 2
}

/// <summary>Help categories 1 to 6; the number picks the HELP_CATEGORY_TITLE_000n text.</summary>
public enum HelpAndTipsCategory
{
	BattleRules = 1,
	TeamManagement,
	BuildAndConstruct,
	Social,
	CustomerSupport,
	MoreTips
}

/// <summary>
/// Kind of an item shown in a bundle or given as a reward; the numbers are GeneralRewardItem's cell
/// codes, since StoryDetails hands them to CustomReward.
/// </summary>
public enum BundleItemType
{
	PremiumCurrency = 1,
	SocialCurrency,
	Coins,
	Energy,
	HeroPower,
	Units,
	EvolutionMaterial,
	InventorySpace,
	SocialGachaTicket,
	PremiumGachaTicket
}

/// <summary>Kind of a line in the bundle information popup.</summary>
public enum BundleContentType
{
	Coins,
	SocialCurrency,
	Energy,
	HeroPower,
	InventorySpace,
	Units,
	EvolutionMaterial
}

/// <summary>Which feature the paged information popup explains.</summary>
public enum InformationPopupCategory
{
	SQUADSETUP,
	LEVELUP,
	EVOLVE,
	EVOMAT,
	GACHA
}

/// <summary>Glossary categories; the number picks the GLOSSARY_CATEGORY_000n text.</summary>
public enum GlossaryCategory
{
	Terms = 1,
	Battle,
	Bots,
	Gacha,
	Social
}

/// <summary>Glossary entries; the number picks the GLOSSARY_TITLE_/GLOSSARY_DESCRIPTION_000n texts.</summary>
public enum Glossary
{
	HP = 1,
	CD,
	LV,
	ATK,
	REC,
	COST,
	PTS
}

/// <summary>The shop buttons, passed with their click to ShopScene.</summary>
public enum ShopItemObjectType
{
	ShopButtonEnergy,
	ShopButtonIncreaseUnitInventoryCapacity,
	ShopButtonIncreaseFriendCapacity,
	ShopButtonHeroPower,
	ShopButtonBundle,
	ShopButtonIAP
}

/// <summary>A bundle's type field from the server (BundleObject: 1 event, 2 event-triggered).</summary>
public enum BundleType
{
	Permanent = 0,
	Event = 1,
	EventTriggered = 2,
	/// <summary>Bought on the device without the server's time; no bundle the server sends has it.</summary>
	BundleTypeLocal = -1
}

/// <summary>Kind of account, saved as "at" in the player record.</summary>
public enum AccountType
{
	Noob
}

/// <summary>
/// The trigger of a cash bundle pack (MInAppPurchasePackData.trigger); the number also picks the
/// CASH_BUNDLE_n_DESCRIPTION text.
/// </summary>
public enum CashBundleTriggerType
{
	FIRST_TIME = 1,
	AFTER_BATTLE_DEFEAT,
	OUT_OF_ENERGY,
	AFTER_GACHA
}

/// <summary>
/// MInAppPurchasePackData.type: a pack sold in the shop (the default 1), a cash bundle offered by a
/// trigger, or a survey pack that the shop list skips.
/// </summary>
public enum CASH_BUNDLE_PACK_TYPE
{
	NORMAL = 1,
	INTERNAL_PURCHASE,
	NEW_GUEST_SURVEY
}

/// <summary>Account networks, turned into the server's network names by EvbeDorUtilities.GetNetwork.</summary>
public enum NetworkType
{
	Guest,
	Facebook,
	GalnovoLive
}

/// <summary>Where a shop purchase was started from.</summary>
public enum ShopActivityLocation
{
	Shop,
	DuringBattle,
	PostBattle,
	Social
}

/// <summary>The battle tutorial prefabs (Puzzle/Tutorial/TutorialNode*); one bit each, as GamePlayer.tutorialStep keeps
/// the nodes done (TutorialService tests 2, 4, 8, 32).</summary>
public enum TutorialNode
{
	Node0 = 1,
	Node1 = 2,
	Node2 = 4,
	Node3 = 8,
	Node4 = 16,
	Node5 = 32,
	Node11b = 64,
	Node16b = 128
}

/// <summary>Sort orders of the friend list, stepped through in this order until MAX.</summary>
public enum SocialPlayerOrderType
{
	LAST_LOGIN,
	ELEMENT,
	RARITY,
	HP,
	ATK,
	RECOVERY,
	MAX
}

/// <summary>Product kind passed to the store when it is set up.</summary>
public enum Consumable
{
	kConsumable
}

/// <summary>Direction of a swipe on the gacha pages.</summary>
public enum SwipeDirection
{
	SwipeDirectionNone,
	SwipeDirectionLeft,
	SwipeDirectionRight
}

/// <summary>Why a bundle purchase was refused.</summary>
public enum ShopPurchaseFailureType
{
	NotEnoughPremiumCurrency,
	ItemExpired,
	OverPurchaseLimit,
	EventTriggeredOverDue,
	EventTriggeredConditionNotFulfilled
}

/// <summary>Graphics setting, saved as an int ("playerGraphicsLevel").</summary>
public enum GraphicsLevel
{
	Low,
	High
}

/// <summary>State of a story chapter in the mission log, saved as an int per chapter.</summary>
public enum MissionLogStatus
{
	NEW,
	READ,
	CLAIMED
}

/// <summary>
/// Hero model animations. Power1 and Super are picked by number for gem combos, and Cute1..Cute2 is
/// a range, so the order matters.
/// </summary>
public enum CharacterAnimType
{
	Idle,
	Power1,
	Power2,
	Super,
	Cute1,
	Cute2,
	OnWin,
	OnLose,
	Continue,
	StartRun
}

/// <summary>InboxObject.BroadcastLink: the screen a news item leads to (6, Web, needs the item's URL).</summary>
public enum InboxBroadcastLinkType
{
	Main = 1,
	Event,
	Gacha,
	Bundle,
	Premium,
	Web,
	Message
}

/// <summary>The links of the about popup.</summary>
public enum AboutLinkType
{
	VisitCytera,
	VisitGalnovo,
	CustomerSupport,
	CustomerSupportGalnovo,
	TermsOfUse,
	PrivacyPolicy,
	GalnovoTOS,
	GalnovoPrivacyPolicy
}

/// <summary>Horizontal alignment of a FormatLine.</summary>
public enum WidgetAlignment
{
	LEFT,
	CENTER,
	RIGHT
}

/// <summary>Enemy special skills by the mob special skill table's ID (the ESN_n texts).</summary>
public enum MobSkillType
{
	ExtraAttack = 1,
	RedShield,
	BlueShield,
	GreenShield,
	YellowShield,
	PurpleShield,
	SelfRevive,
	RandomConvertGem,
	RedConvertGem,
	GreenConvertGem,
	BlueConvertGem,
	PurpleConvertGem,
	YellowConvertGem,
	HealingConvertGem,
	ComboShield,
	Enrage,
	Healing,
	RedEncrypt,
	GreenEncrypt,
	BlueEncrypt,
	PurpleEncrypt,
	YellowEncrypt,
	HealingEncrypt
}

/// <summary>The two gacha ticket kinds a bundle can give.</summary>
public enum GachaTicketType
{
	Social,
	Premium
}

/// <summary>What a bundle trigger's TriggerType waits for.</summary>
public enum BundleTriggerType
{
	Level = 1,
	Mission
}

/// <summary>The affliction a skill sub group causes or resists (MSkillSubGroup, 0 for none).</summary>
public enum Affliction_Type
{
	None
}

/// <summary>Tag passed with a server request that is not queued behind others.</summary>
public enum CoroutineTypes
{
	NONQUEUED_COROUTINE
}

/// <summary>Ids of the reward cells (GeneralRewardItem codes) used by cash bundle packs.</summary>
public enum CustomRewardId
{
	DIAMOND = 1,
	CP,
	GOLD,
	HP_RECOVERY,
	H_POWER,
	UNIT,
	EVOLUTION_MATERIAL,
	UNIT_SPACE
}

/// <summary>
/// Reward cell codes used by code redemption (GeneralRewardItem): as its comment says, hero power is
/// shown as Stamina and social currency as Gems.
/// </summary>
public enum CustomRewardType
{
	Gems = 2,
	Coin,
	Energy,
	Stamina,
	GetItem,
	EvolutionItem
}

/// <summary>Banner folders on the content server that BannerAssetService downloads from.</summary>
public static class BannerInteractType
{
	public const string EVENTS = "events";
}

/// <summary>Time lengths in seconds.</summary>
public static class Constants
{
	public const int NUMBER_OF_SECONDS_PER_MINUTE = 60;
	public const int NUMBER_OF_SECONDS_PER_HOUR = 60 * NUMBER_OF_SECONDS_PER_MINUTE;
	public const int NUMBER_OF_SECONDS_PER_DAY = 24 * NUMBER_OF_SECONDS_PER_HOUR;
}
