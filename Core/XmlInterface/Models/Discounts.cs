/*
 * Distinguishes discount from markup; dmDiscount is zero, the default.
 */
namespace Core.XmlInterface.Models;

public enum DiscountMode
{
    dmDiscount,
    dmMarkup
}
