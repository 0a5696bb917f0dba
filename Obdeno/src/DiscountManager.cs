/*
 * Lists, applies and removes the bag's discounts (loyalty rewards, gift cards and coupons) through
 * managers resolved from the app container on every property access. Applying coupons or rewards,
 * and removing any discount, changes the bag through BagManager and then sends a MessagingCenter
 * message. Before a coupon is applied, its code is looked up among the offers, and an expired
 * match is refused with an alert. The getters for coupons, promotions and rewards fill in each
 * item's Description before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public static class DiscountManager
    {
        private static LoyaltyManager LoyaltyMgr => AppContainer.Resolve<LoyaltyManager>();

        private static BagManager BagMgr => AppContainer.Resolve<BagManager>();

        private static OffersManager OffersMgr => AppContainer.Resolve<OffersManager>();

        private static IAlertService AlertService => AppContainer.Resolve<IAlertService>();

        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        /// <summary>
        /// Builds the list in a fixed order: a rewards entry only when the balance is above zero,
        /// then all gift cards, then the bag's coupons.
        /// </summary>
        public static async Task<IEnumerable<Discount>> GetAvailableDiscounts()
        {
            var discounts = new List<Discount>();
            var rewardsBalance = await LoyaltyMgr.GetRewardsBalance();
            if (rewardsBalance > 0)
            {
                // The region's price format is used as a composite format string, with the balance
                // as argument {0}.
                var rewards = string.Format(RegionMgr.GetPriceFormat(), rewardsBalance);
                // IsApplied is true when the bag already holds a rewards discount.
                discounts.Add(new Discount
                {
                    Name = LocalizationService.GetText("ObdenoListRewards"),
                    Amount = rewardsBalance,
                    IsApplied = BagMgr.MyBag.Rewards != null,
                    Description = LocalizationService.GetText("ObdenoListRewards") + " - " + rewards
                });
            }

            discounts.AddRange(BagMgr.GiftCards);
            discounts.AddRange(BagMgr.MyBag.Coupons);
            return discounts;
        }

        /// <summary>
        /// Returns the added coupon or gift card; returns null when the discount already matches a
        /// bag coupon by Equals, when the matching offer is expired, or when rewards were applied.
        /// </summary>
        public static async Task<Discount> ApplyDiscount(Discount discount)
        {
            if (!BagMgr.MyBag.Coupons.Any(d => d.Equals(discount)))
            {
                if (discount is DiscountCoupon coupon)
                {
                    // Offers with no EcomCode are skipped, and codes are compared ignoring case; a
                    // coupon with no matching offer is applied as is.
                    var offer = (await OffersMgr.GetOffers()).FirstOrDefault(o =>
                        !string.IsNullOrEmpty(o.EcomCode) &&
                        o.EcomCode.Equals(coupon.Code, StringComparison.InvariantCultureIgnoreCase));

                    if (offer == null)
                    {
                        return await ApplyCoupon(coupon);
                    }

                    if (offer.IsExpired)
                    {
                        // Falls through to return null after the alert, so the coupon is not
                        // added.
                        await AlertService.DisplayAlertAsync(LocalizationService.GetText("ThisPromoCodeIsNoLongerAvailable"), null);
                    }
                    else
                    {
                        return await ApplyCoupon(coupon);
                    }
                }
                else if (discount is DiscountGiftCard giftCard)
                {
                    // Unlike the other branches, adding a gift card sends no DISCOUNT_APPLIED
                    // message.
                    await BagMgr.AddGiftCard(giftCard.GiftCard);
                    return giftCard;
                }
                else
                {
                    // Any discount that is neither a coupon nor a gift card is handled as rewards.
                    await BagMgr.ApplyRewards();
                    MessagingCenter.Send(Application.Current, Messages.DISCOUNT_APPLIED);
                }
            }
            return null;
        }

        public static async Task RemoveDiscount(Discount discount)
        {
            if (discount is DiscountCoupon coupon)
            {
                await BagMgr.RemoveCoupon(coupon);
                // Here the discount is the message sender, while the apply messages use
                // Application.Current.
                MessagingCenter.Send(discount, Messages.DISCOUNT_REMOVED);
            }
            else if (discount is DiscountGiftCard giftCard)
            {
                await BagMgr.RemoveGiftCard(giftCard.GiftCard);
                MessagingCenter.Send(discount, Messages.DISCOUNT_REMOVED);
            }
            else
            {
                await BagMgr.RemoveRewards();
                MessagingCenter.Send(discount, Messages.DISCOUNT_REMOVED);
            }
        }

        public static async Task<IEnumerable<DiscountCoupon>> GetCoupons()
        {
            // Only applied coupons are returned; ToList keeps the same coupon objects, so the
            // Description updates below change the bag's coupons.
            var coupons = BagMgr.MyBag.Coupons.Where(c => c.IsApplied).ToList();
            foreach (var c in coupons)
            {
                if (!string.IsNullOrEmpty(c.PromotionId))
                {
                    // Lookups run one after another, one per coupon with a PromotionId; a null
                    // promotion leaves Description as e.g. "SAVE - ".
                    var promotion = await PromotionsManager.GetPromotion(c.PromotionId, false);
                    c.Description = c.Name + " - " + promotion?.Description;
                }
            }

            return coupons;
        }

        public static async Task<IEnumerable<DiscountPromotion>> GetPromotions()
        {
            var promotions = BagMgr.MyBag.Promotions;
            // Updates the bag's promotion objects in place; a missing promotion sets Description
            // to null.
            foreach (var p in promotions)
            {
                var prom = await PromotionsManager.GetPromotion(p.Id, false);
                p.Description = prom?.Description;
            }

            return promotions;
        }

        public static Discount GetRewardsDiscount()
        {
            // Returns null when the bag has no rewards discount.
            var rewardsDiscount = BagMgr.MyBag.Rewards;
            if (rewardsDiscount != null)
            {
                rewardsDiscount.Description = rewardsDiscount.Name + " " +
                                              MoneyHelper.FormatWithCurrency(rewardsDiscount.Amount);
            }

            return rewardsDiscount;
        }

        private static async Task<DiscountCoupon> ApplyCoupon(DiscountCoupon coupon)
        {
            var res = await BagMgr.AddCoupon(coupon);
            // Sends DISCOUNT_APPLIED even when AddCoupon returns null.
            MessagingCenter.Send(Application.Current, Messages.DISCOUNT_APPLIED);
            return res;
        }
    }
}
