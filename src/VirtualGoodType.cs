/*
 * Virtual goods kinds numbered 0 to 9, with none as the default.
 */
using UnityEngine;

public enum VirtualGoodType
{
    none = 0,
	credits = 1,
	gold = 2,
	stickers = 3,
	tokens = 4,
	magic = 5,
	promo = 6,
	upgrade = 7,
	logo = 8,
	color = 9
}
