/*
 * Turns item records into ItemData objects and draws them on bag buttons. getItemDataByJson reads
 * one JSON item and uses its type string to pick a builder. The builder looks up the item's XML
 * row, follows its spr_id to a row under "World/" that holds the texture, then the JSON values are
 * copied on top. For equipment, stats are then scaled by level and star and a battle point is
 * computed. setItemSpr takes such data wrapped in BagItemData and sets the button's texts,
 * sprites, star marks and element or skill icons. One shared instance is reached through
 * getInstance.
 */
using UnityEngine;
using System.Xml;

public class ItemManager {

	public ItemManager() {
		
	}

	private static ItemManager s_oInstance = null;	// 主类物件
	/// <summary>
	/// Lazily creates the shared instance on the first call and returns that same object
	/// afterwards; the public constructor still lets other code build separate instances.
	/// </summary>
	public static ItemManager getInstance()
	{
		if (s_oInstance == null) {
			s_oInstance = new ItemManager();
		}
		return s_oInstance;
	}
	
	/// <summary>
	/// Fills one bag button from item data. The cost, level, BP and number texts are written first,
	/// but the last steps hide those objects and the star group. After this call the visible parts
	/// are the item sprite, the border, any element or skill icon, and the new mark when m_bNew is
	/// set.
	/// </summary>
	public void setItemSpr( GameObject goItemSpr, BagItemData bagItemData ) {
		BagItemBtn bagItemBtn = goItemSpr.GetComponent<BagItemBtn>();
		bagItemBtn.m_itemData = bagItemData;
		// The cost and level texts carry fixed label prefixes before the number; BP and number
		// show the bare value.
		GeneralManager.getInstance().setChildText( bagItemBtn.m_goCostText, "重量:" + bagItemData.m_itemData.m_iCost.ToString() );
		GeneralManager.getInstance().setChildText( bagItemBtn.m_goLvText, "等級:" + bagItemData.m_itemData.m_iLv.ToString() );
		GeneralManager.getInstance().setChildText( bagItemBtn.m_goBPText, bagItemData.m_itemData.m_iBP.ToString() );
		GeneralManager.getInstance().setChildText( bagItemBtn.m_goNumText, bagItemData.m_itemData.m_iNum.ToString() );
		// Point and Money items use fixed sprites loaded from Resources. Every other type takes
		// element 0 of the sprite asset that UpdateManager returns for m_strTexName.
		if ( bagItemData.m_itemData.m_itemType == ItemData.ItemType.Point ) {
			bagItemBtn.m_goItem.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIDaily/point_item" );
		} else if ( bagItemData.m_itemData.m_itemType == ItemData.ItemType.Money ) {
			bagItemBtn.m_goItem.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIDaily/money_item" );
		} else {
			bagItemBtn.m_goItem.GetComponent<SpriteRenderer>().sprite = UpdateManager.getInstance().getSpriteAsset( bagItemData.m_itemData.m_strTexName )[0];
		}
		// The border sprite name is the base path with the color number appended, e.g. color 3
		// loads Textures/UIBag/item_border3.
		bagItemBtn.m_goBorder.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/item_border" + bagItemData.m_itemData.m_iColor );
		// Star marks fill cumulatively: a star value of 3 activates marks 1 to 3 and hides 4 and
		// 5, and 0 hides all five.
		bagItemBtn.m_goStar1.SetActive( bagItemData.m_itemData.m_iStar >= 1 );
		bagItemBtn.m_goStar2.SetActive( bagItemData.m_itemData.m_iStar >= 2 );
		bagItemBtn.m_goStar3.SetActive( bagItemData.m_itemData.m_iStar >= 3 );
		bagItemBtn.m_goStar4.SetActive( bagItemData.m_itemData.m_iStar >= 4 );
		bagItemBtn.m_goStar5.SetActive( bagItemData.m_itemData.m_iStar >= 5 );
		// Even star counts, including 0, put the star group at x 125 and odd counts at x 100; e.g.
		// 2 stars sit at 125 and 3 stars at 100.
		if ( bagItemData.m_itemData.m_iStar % 2 == 0 ) {
			bagItemBtn.m_goStar.GetComponent<Transform>().localPosition = new Vector3( 125, -220, -4 );
		} else {
			bagItemBtn.m_goStar.GetComponent<Transform>().localPosition = new Vector3( 100, -220, -4 );
		}
		// Both icons are hidden first so that a reused button does not keep an icon from the item
		// it showed before.
		bagItemBtn.m_goCharIcon.SetActive( false );
		bagItemBtn.m_goSkillIcon.SetActive( false );
		// Any type outside Res, Skill, Point, Money and Exp is handled as equipment and cast to
		// EquipData. For these types, the element icon shows only when the char type is not None.
		if ( bagItemData.m_itemData.m_itemType != ItemData.ItemType.Res && 
			bagItemData.m_itemData.m_itemType != ItemData.ItemType.Skill &&
			bagItemData.m_itemData.m_itemType != ItemData.ItemType.Point &&
			bagItemData.m_itemData.m_itemType != ItemData.ItemType.Money &&
			bagItemData.m_itemData.m_itemType != ItemData.ItemType.Exp ) {
			EquipData equipData = (EquipData)bagItemData.m_itemData;
			if ( equipData.m_charType != EquipData.CharType.None ) {
				bagItemBtn.m_goCharIcon.SetActive( true );
				if ( equipData.m_charType == EquipData.CharType.Fire ) {
					bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/fire_icon" );
				} else if ( equipData.m_charType == EquipData.CharType.Water ) {
						bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/water_icon" );
					} else if ( equipData.m_charType == EquipData.CharType.Wind ) {
						bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/wind_icon" );
					} else if ( equipData.m_charType == EquipData.CharType.Earth ) {
						bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/earth_icon" );
					}
			}
		} else if ( bagItemData.m_itemData.m_itemType == ItemData.ItemType.Skill ) {
			// Within this branch the skill icon is always shown, with an active or passive sprite.
			// The element icon uses the same four-way choice as equipment, taken from the skill's
			// char type.
			bagItemBtn.m_goSkillIcon.SetActive( true );
			SkillData skillData = (SkillData)bagItemData.m_itemData;
			if ( skillData.m_skillType == SkillData.SkillType.Active ) {
				bagItemBtn.m_goSkillIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/active_icon" );
			} else if ( skillData.m_skillType == SkillData.SkillType.Passive ) {
				bagItemBtn.m_goSkillIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/passive_icon" );
			}
			if ( skillData.m_charType != EquipData.CharType.None ) {
				bagItemBtn.m_goCharIcon.SetActive( true );
				if ( skillData.m_charType == EquipData.CharType.Fire ) {
					bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/fire_icon" );
				} else if ( skillData.m_charType == EquipData.CharType.Water ) {
						bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/water_icon" );
					} else if ( skillData.m_charType == EquipData.CharType.Wind ) {
						bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/wind_icon" );
					} else if ( skillData.m_charType == EquipData.CharType.Earth ) {
						bagItemBtn.m_goCharIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Textures/UIBag/earth_icon" );
					}
			}
		}
		// These objects were filled above but are hidden here, so the text changes only become
		// visible if other code re-enables them.
		bagItemBtn.m_goCostText.SetActive( false );
		bagItemBtn.m_goLvText.SetActive( false );
		bagItemBtn.m_goStar.SetActive( false );
		bagItemBtn.m_goBPText.SetActive( false );
		bagItemBtn.m_goNumText.SetActive( false );
		bagItemBtn.m_goNew.SetActive( bagItemData.m_bNew );
	}
	
	/// <summary>
	/// Builds an ItemData from one JSON item. The type is upper-cased, so "weap" and "WEAP" match
	/// alike. Point, Money and Exp become plain ItemData objects holding only a type and a count.
	/// The other types are built from XML by item_id and lv, then overlaid with JSON fields.
	/// </summary>
	public ItemData getItemDataByJson( JSONObject jItem ) {
		string strType = jItem.optString( "type" ).ToUpper();
		ItemData itemData = null;
		if ( strType.Equals( "POINT" ) ) {
			itemData = new ItemData();
			itemData.m_itemType = ItemData.ItemType.Point;
			itemData.m_iNum = jItem.optInt( "num" );
		} else if ( strType.Equals( "MONEY" ) ) {
			itemData = new ItemData();
			itemData.m_itemType = ItemData.ItemType.Money;
			itemData.m_iNum = jItem.optInt( "num" );
		} else if ( strType.Equals( "EXP" ) ) {
			itemData = new ItemData();
			itemData.m_itemType = ItemData.ItemType.Exp;
			itemData.m_iNum = jItem.optInt( "num" );
		} else {
			// The XML builders for the remaining types all need an item id and a level.
			int iLv = jItem.optInt( "lv" );
			int iItemId = jItem.optInt( "item_id" );
			// getEquipData and getResDataById do not set m_itemType, so the type is assigned here
			// right after each builder returns.
			if ( strType.Equals( "WEAP" ) ) {
				itemData = getWeapDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Weap;
			} else if ( strType.Equals( "HEAD" ) ) {
				itemData = getHeadDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Head;
			} else if ( strType.Equals( "HAND" ) ) {
				itemData = getHandDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Hand;
			} else if ( strType.Equals( "BODY" ) ) {
				itemData = getBodyDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Body;
			} else if ( strType.Equals( "LEG" ) ) {
				itemData = getLegDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Leg;
			} else if ( strType.Equals( "ORNAMENT" ) ) {
				itemData = getOrnamentDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Ornament;
			} else if ( strType.Equals( "SKILL" ) ) {
				itemData = getSkillDataById( iItemId, iLv );
				itemData.m_itemType = ItemData.ItemType.Skill;
			} else if ( strType.Equals( "RES" ) ) {
					itemData = getResDataById( iItemId, iLv );
					itemData.m_itemType = ItemData.ItemType.Res;
			}
			// Star, cost, experience, max level, price, color and count come from the JSON rather
			// than the XML. Star must be set before the scaling below, because the scaling reads
			// it.
			itemData.m_iStar = jItem.optInt( "star" );
			itemData.m_iCost = jItem.optInt( "cost" );
			itemData.m_fExp = jItem.optFloat( "exp" );
			itemData.m_fTotalExp = jItem.optFloat( "total_exp" );
			itemData.m_fUpgradeExp = jItem.optFloat( "upgrade_exp" );
			itemData.m_iMaxLv = jItem.optInt( "max_lv" );
			itemData.m_fPrice = jItem.optFloat( "price" );
			itemData.m_iColor = jItem.optInt( "color" );
			itemData.m_iNum = jItem.optInt( "num" );
			// The prefix text is split on commas, e.g. "a,b" becomes the two entries "a" and "b".
			string strPrefix = jItem.optString( "prefix" );
			if ( strPrefix != null ) {
				itemData.m_arrPrefix = jItem.optString( "prefix" ).Split( new char[] { ',' } );
			}
			// Everything except Skill and Res is scaled as equipment. fLevel is lv minus 1, so a
			// level 1 item keeps its XML stats. Each stat grows only when positive, and the added
			// amount is floored.
			if ( !strType.Equals( "SKILL" ) && !strType.Equals( "RES" ) ) {
				EquipData equip = (EquipData)itemData;
				float fLevel = equip.m_iLv - 1;
				if ( equip.m_fAtk > 0 ) {
					// Example: atk 100, star 4, lv 3 gives (100*0.02*2+1)*2 = 10, so atk becomes
					// 110.
					equip.m_fAtk += Mathf.FloorToInt( ( equip.m_fAtk * 0.02f * ( equip.m_iStar / 2f ) + 1 ) * fLevel );
				}
				if ( equip.m_fAts > 0 ) {
					equip.m_fAts += Mathf.FloorToInt( ( equip.m_fAts * 0.03f * ( equip.m_iStar / 2f ) + 1 ) * fLevel );
				}
				if ( equip.m_fHp > 0 ) {
					// Example: hp 200, star 5, lv 3 adds 200*0.1*0.5*2 = 20, giving 220.
					equip.m_fHp += Mathf.FloorToInt( equip.m_fHp * 0.1f * ( equip.m_iStar / 10f ) * fLevel );
				}
				if ( equip.m_fDef > 0 ) {
					// Example: def 50, star 2, lv 2 adds 50*0.01*(1+3)*1 = 2, giving 52.
					equip.m_fDef += Mathf.FloorToInt( equip.m_fDef * 0.01f * ( (float)equip.m_iStar / 2f + 3 ) * fLevel );
				}
				if ( equip.m_fAdf > 0 ) {
					equip.m_fAdf += Mathf.FloorToInt( equip.m_fAdf * 0.016f * ( (float)equip.m_iStar / 2f + 3 ) * fLevel );
				}
				// Runs after the scaling, so the battle point reflects the leveled stats.
				setBattlePoint( strType, equip );
			}
		}
		return itemData;
	}
	
	/// <summary>
	/// Maps an upper-case element name to CharType; any other text, lower-case included, yields
	/// None. Callers in this class upper-case the name first.
	/// </summary>
	protected EquipData.CharType getCharType( string strCharType ) {
		EquipData.CharType charType = EquipData.CharType.None;
		if ( strCharType.Equals( "FIRE" ) ) {
			charType = EquipData.CharType.Fire;
		} else if ( strCharType.Equals( "WATER" ) ) {
				charType = EquipData.CharType.Water;
			} else if ( strCharType.Equals( "WIND" ) ) {
				charType = EquipData.CharType.Wind;
			} else if ( strCharType.Equals( "EARTH" ) ) {
				charType = EquipData.CharType.Earth;
			}
		return charType;
	}
	
	/// <summary>
	/// Unknown names fall back to Sword, so unrecognized text reads the same as SWORD.
	/// </summary>
	protected EquipData.WeapType getWeapType( string strWeapType ) {
		EquipData.WeapType weapType = EquipData.WeapType.Sword;
		if ( strWeapType.Equals( "SWORD" ) ) {
			weapType = EquipData.WeapType.Sword;
		} else if ( strWeapType.Equals( "SICKLE" ) ) {
				weapType = EquipData.WeapType.Sickle;
			} else if ( strWeapType.Equals( "DARK" ) ) {
				weapType = EquipData.WeapType.Dark;
			} else if ( strWeapType.Equals( "GUN" ) ) {
				weapType = EquipData.WeapType.Gun;
			}
		return weapType;
	}
	
	/// <summary>
	/// Anything other than MAGIC yields Physic.
	/// </summary>
	protected EquipData.AttackType getAttackType( string strAtkType ) {
		EquipData.AttackType atkType = EquipData.AttackType.Physic;
		if ( strAtkType.Equals( "PHYSIC" ) ) {
			atkType = EquipData.AttackType.Physic;
		} else if ( strAtkType.Equals( "MAGIC" ) ) {
				atkType = EquipData.AttackType.Magic;
			}
		return atkType;
	}
	
	/// <summary>
	/// Unknown names fall back to Chain.
	/// </summary>
	protected EquipData.NatureType getNatureType( string strNatureType ) {
		EquipData.NatureType nativeType = EquipData.NatureType.Chain;
		if ( strNatureType.Equals( "CHAIN" ) ) {
			nativeType = EquipData.NatureType.Chain;
		} else if ( strNatureType.Equals( "CLOTH" ) ) {
				nativeType = EquipData.NatureType.Cloth;
			} else if ( strNatureType.Equals( "LEATHER" ) ) {
				nativeType = EquipData.NatureType.Leather;
			} else if ( strNatureType.Equals( "PLATE" ) ) {
				nativeType = EquipData.NatureType.Plate;
			}
		return nativeType;
	}
	
	/// <summary>
	/// Anything other than NECK yields Ear.
	/// </summary>
	protected EquipData.OrnamentType getOrnamentType( string strOrnamentType ) {
		EquipData.OrnamentType ornamentType = EquipData.OrnamentType.Ear;
		if ( strOrnamentType.Equals( "EAR" ) ) {
			ornamentType = EquipData.OrnamentType.Ear;
		} else if ( strOrnamentType.Equals( "NECK" ) ) {
				ornamentType = EquipData.OrnamentType.Neck;
			}
		return ornamentType;
	}
	
	/// <summary>
	/// Writes m_iBP from the stats, floored. Type strings other than those listed leave m_iBP
	/// unchanged. For a weapon, hit is divided by 100 before it is added to attack speed. Example:
	/// atk 100, ats 0, atk_dis 0, atk_spd 1, hit 50, cri 0 gives 100*(1+0.5) = 150.
	/// </summary>
	protected void setBattlePoint( string strType, EquipData equipData ) {
		if ( strType.Equals( "WEAP" ) ) {
			float fBP = ( ( equipData.m_fAtk + equipData.m_fAts + equipData.m_fAtkDis ) * ( equipData.m_fAtkSpd + equipData.m_fHit / 100 ) + equipData.m_fCri * equipData.m_fCriDmg * 10 );
			equipData.m_iBP = Mathf.FloorToInt( fBP );
		} else if ( strType.Equals( "HEAD" ) || 
			strType.Equals( "HAND" ) ||
			strType.Equals( "BODY" ) ||
			strType.Equals( "LEG" ) ||
			strType.Equals( "ORNAMENT" ) ) {
			// Example for armor or ornaments: spd 1, hp 20, def 5 and all else 0 gives 100+200+50
			// = 350.
			float fBP = ( equipData.m_fSpd * 100 + equipData.m_fHp * 10 +
				( equipData.m_fFireEle + equipData.m_fWaterEle + equipData.m_fWindEle + equipData.m_fEarthEle + equipData.m_fDef ) * 10 +
				( equipData.m_fAtkSpd * 100 + equipData.m_fCri * equipData.m_fCriDmg * 10 ) );
			equipData.m_iBP = Mathf.FloorToInt( fBP );
		}
	}
	
	/// <summary>
	/// Two lookups: the weap row found by item id supplies spr_id, which keys the World/weap row
	/// holding the texture name and size. The head, hand, body, leg and ornament builders below
	/// repeat this pattern with their own table names.
	/// </summary>
	protected EquipData getWeapDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "weap", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/weap", iWorldEquipId.ToString() );
		EquipData equip = getEquipData( xmlNodeWorldItem, xmlNodeItem, iLv );
		return equip;
	}
	protected EquipData getHeadDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "head", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/head", iWorldEquipId.ToString() );
		EquipData equip = getEquipData( xmlNodeWorldItem, xmlNodeItem, iLv );
		return equip;
	}
	protected EquipData getHandDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "hand", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/hand", iWorldEquipId.ToString() );
		EquipData equip = getEquipData( xmlNodeWorldItem, xmlNodeItem, iLv );
		return equip;
	}
	protected EquipData getBodyDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "body", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/body", iWorldEquipId.ToString() );
		EquipData equip = getEquipData( xmlNodeWorldItem, xmlNodeItem, iLv );
		return equip;
	}
	protected EquipData getLegDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "leg", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/leg", iWorldEquipId.ToString() );
		EquipData equip = getEquipData( xmlNodeWorldItem, xmlNodeItem, iLv );
		return equip;
	}
	protected EquipData getOrnamentDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "ornament", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/ornament", iWorldEquipId.ToString() );
		EquipData equip = getEquipData( xmlNodeWorldItem, xmlNodeItem, iLv );
		return equip;
	}
	
	/// <summary>
	/// Builds an EquipData from an item row and its World row. id, name, tex_name, w and h are read
	/// without a null check, so these attributes must exist. Every other attribute is optional, and
	/// when one is missing the field keeps the value EquipData starts with.
	/// </summary>
	protected EquipData getEquipData( XmlNode xmlWorldEquip, XmlNode xmlEquip, int iLv ) {
		EquipData equip = new EquipData();
		equip.m_iItemId = int.Parse( xmlEquip.Attributes["id"].Value );
		equip.m_iLv = iLv;
		equip.m_strName = xmlEquip.Attributes["name"].Value;
		equip.m_strTexName = xmlWorldEquip.Attributes["tex_name"].Value;
		equip.m_iTexW = int.Parse( xmlWorldEquip.Attributes["w"].Value );
		equip.m_iTexH = int.Parse( xmlWorldEquip.Attributes["h"].Value );
		
		if( xmlEquip.Attributes["nature"] != null ){
			// Type texts are upper-cased before mapping, so the XML may write them in any case.
			string natureType = xmlEquip.Attributes["nature"].Value.ToString().ToUpper();
			equip.m_natureType = getNatureType( natureType );
		}
		if( xmlEquip.Attributes["char_type"] != null ){
			string charType = xmlEquip.Attributes["char_type"].Value.ToString().ToUpper();
			equip.m_charType = getCharType( charType );
		}
		if( xmlEquip.Attributes["orn_type"] != null ){
			string ornaType = xmlEquip.Attributes["orn_type"].Value.ToString().ToUpper();
			equip.m_ornamentType = getOrnamentType( ornaType );
		}
		if( xmlEquip.Attributes["atk_type"] != null ){
			string atkType = xmlEquip.Attributes["atk_type"].Value.ToString().ToUpper();
			equip.m_attackType = getAttackType( atkType );
		}
		if( xmlEquip.Attributes["weap_type"] != null ){
			string weapType = xmlEquip.Attributes["weap_type"].Value.ToString().ToUpper();
			equip.m_weapType = getWeapType( weapType );
		}
		
		// Numeric attributes go through float.Parse, which follows the current culture's number
		// format.
		if( xmlEquip.Attributes["mp"] != null ){
			equip.m_fMp = float.Parse( xmlEquip.Attributes["mp"].Value );
		}
		if( xmlEquip.Attributes["sp"] != null ){
			equip.m_fSp = float.Parse( xmlEquip.Attributes["sp"].Value );
		}
		if( xmlEquip.Attributes["rp"] != null ){
			equip.m_fRp = float.Parse( xmlEquip.Attributes["rp"].Value );
		}
		if( xmlEquip.Attributes["tp"] != null ){
			equip.m_fTp = float.Parse( xmlEquip.Attributes["tp"].Value );
		}
		if( xmlEquip.Attributes["agi"] != null ){
			equip.m_fAgi = float.Parse( xmlEquip.Attributes["agi"].Value );
		}
		if( xmlEquip.Attributes["cri"] != null ){
			equip.m_fCri = float.Parse( xmlEquip.Attributes["cri"].Value );
		}
		if( xmlEquip.Attributes["hit"] != null ){
			equip.m_fHit = float.Parse( xmlEquip.Attributes["hit"].Value );
		}
		if( xmlEquip.Attributes["cri_dmg"] != null ){
			equip.m_fCriDmg = float.Parse( xmlEquip.Attributes["cri_dmg"].Value );
		}
		if( xmlEquip.Attributes["spd"] != null ){
			equip.m_fSpd = float.Parse( xmlEquip.Attributes["spd"].Value );
		}
		if( xmlEquip.Attributes["atk_spd"] != null ){
			equip.m_fAtkSpd = float.Parse( xmlEquip.Attributes["atk_spd"].Value );
		}
		if( xmlEquip.Attributes["atk_dis"] != null ){
			equip.m_fAtkDis = float.Parse( xmlEquip.Attributes["atk_dis"].Value );
		}
		if( xmlEquip.Attributes["fire_ele"] != null ){
			equip.m_fFireEle = float.Parse( xmlEquip.Attributes["fire_ele"].Value );
		}
		if( xmlEquip.Attributes["water_ele"] != null ){
			equip.m_fWaterEle = float.Parse( xmlEquip.Attributes["water_ele"].Value );
		}
		if( xmlEquip.Attributes["wind_ele"] != null ){
			equip.m_fWindEle = float.Parse( xmlEquip.Attributes["wind_ele"].Value );
		}
		if( xmlEquip.Attributes["earth_ele"] != null ){
			equip.m_fEarthEle = float.Parse( xmlEquip.Attributes["earth_ele"].Value );
		}
		if( xmlEquip.Attributes["atk"] != null ){
			equip.m_fAtk = float.Parse( xmlEquip.Attributes["atk"].Value );
		}
		if( xmlEquip.Attributes["ats"] != null ){
			equip.m_fAts = float.Parse( xmlEquip.Attributes["ats"].Value );
		}
		if( xmlEquip.Attributes["hp"] != null ){
			equip.m_fHp = float.Parse( xmlEquip.Attributes["hp"].Value );
		}
		if( xmlEquip.Attributes["def"] != null ){
			equip.m_fDef = float.Parse( xmlEquip.Attributes["def"].Value );
		}
		if( xmlEquip.Attributes["adf"] != null ){
			equip.m_fAdf = float.Parse( xmlEquip.Attributes["adf"].Value );
		}
		return equip;
	}
	
	/// <summary>
	/// Uses the same two-table lookup as equipment but builds a plain ItemData. It reads no stats
	/// and needs a des attribute besides id and name.
	/// </summary>
	protected ItemData getResDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "res", iItemId.ToString() );
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/res", iWorldEquipId.ToString() );
		ItemData resData = new ItemData();
		resData.m_iItemId = int.Parse( xmlNodeItem.Attributes["id"].Value );
		resData.m_iLv = iLv;
		resData.m_strName = xmlNodeItem.Attributes["name"].Value;
		resData.m_strTexName = xmlNodeWorldItem.Attributes["tex_name"].Value;
		resData.m_iTexW = int.Parse( xmlNodeWorldItem.Attributes["w"].Value );
		resData.m_iTexH = int.Parse( xmlNodeWorldItem.Attributes["h"].Value );
		resData.m_strDes = xmlNodeItem.Attributes["des"].Value;
		return resData;
	}
	
	/// <summary>
	/// When no skill row matches the id, row "1" is used instead, so the item id, name and texture
	/// then come from that row. The SkillData object itself comes from SkillManager using the
	/// requested id and level. This method then overwrites its id, level, name, texture fields and
	/// element.
	/// </summary>
	protected ItemData getSkillDataById( int iItemId, int iLv ) {
		XmlNode xmlNodeItem = XMLManager.getInstance().getElementById( "skill", iItemId.ToString() );
		if ( xmlNodeItem == null ) {
			xmlNodeItem = XMLManager.getInstance().getElementById( "skill", "1" );
		}		
		int iWorldEquipId = int.Parse( xmlNodeItem.Attributes["spr_id"].Value );
		XmlNode xmlNodeWorldItem = XMLManager.getInstance().getElementById( "World/skill", iWorldEquipId.ToString() );
		SkillData skillData = SkillManager.getInstance().getSkillDataById( iItemId, iLv );
		skillData.m_iItemId = int.Parse( xmlNodeItem.Attributes["id"].Value );
		skillData.m_iLv = iLv;
		skillData.m_strName = xmlNodeItem.Attributes["name"].Value;
		skillData.m_strTexName = xmlNodeWorldItem.Attributes["tex_name"].Value;
		skillData.m_iTexW = int.Parse( xmlNodeWorldItem.Attributes["w"].Value );
		skillData.m_iTexH = int.Parse( xmlNodeWorldItem.Attributes["h"].Value );
		if( xmlNodeItem.Attributes["char_type"] != null ){
			string charType = xmlNodeItem.Attributes["char_type"].Value.ToString().ToUpper();
			skillData.m_charType = getCharType( charType );
		}
		return skillData;
	}
	
	/// <summary>
	/// Cost grows by 50 per level from a base of 100; e.g. level 2 needs 200.
	/// </summary>
	public int getCostNeed( ItemData itemData ) {
		return Mathf.FloorToInt( itemData.m_iLv * 50 + 100 );
	}
	/// <summary>
	/// Scales by 1.12 raised to iLv, times the star value and cost/10, then floors; a star or cost
	/// of 0 gives 0. Example: iLv 1, star 2, cost 20 gives 100*1.12*2*2 = 448.
	/// </summary>
	public int getExpNeed( ItemData itemData, int iLv ) {
		return Mathf.FloorToInt( 100 * Mathf.Pow( 1.12f, iLv ) * itemData.m_iStar * ( itemData.m_iCost / 10f ) );
	}
}
