using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Obdeno
{
    /// <summary>
    /// Card form of the credit card sheet. A new card needs a number that fits one of the card
    /// types the server accepts, an expiry date in MM/YYYY (MM/YY is read as 20YY) that has not
    /// passed, and a security code of the type's length. An edited saved card shows its masked
    /// number, which must be typed again in full (a saved card is changed by saving it anew), and
    /// may leave the security code empty.
    /// </summary>
    public class CreditCardViewViewModel : ViewModelBase
    {
        private readonly Payment _payment;
        private string _cardNumber;
        private string _expirationDate;
        private string _securityCode;

        private BillingManager BillingMgr => AppContainer.Resolve<BillingManager>();

        public CreditCardViewViewModel(Payment creditCard)
        {
            _payment = creditCard;
            _cardNumber = creditCard?.PaymentCard?.Number;
            _expirationDate = creditCard?.PaymentCard?.ExpirationDate;
        }

        /// <summary>
        /// Raised after every change of a field, so the sheet can recheck its Continue button.
        /// </summary>
        public event EventHandler UpdateBindings;

        public bool IsEditing => _payment != null;

        public string CardNumber
        {
            get => _cardNumber;
            set => SetField(ref _cardNumber, value);
        }

        public string ExpirationDate
        {
            get => _expirationDate;
            set => SetField(ref _expirationDate, value);
        }

        public string SecurityCode
        {
            get => _securityCode;
            set => SetField(ref _securityCode, value);
        }

        /// <summary>
        /// The card type the number belongs to; the saved type while the masked number is kept.
        /// </summary>
        public string CardType => IsNumberUnchanged ? _payment.PaymentCard?.CardType : GetCardSpec()?.CardType;

        /// <summary>
        /// Icon of the detected card type, or null while the type is unknown.
        /// </summary>
        public string CardImage => CardType == null ? null : CreditCard.Image;

        public bool IsCreditCardValid => IsNumberValid && IsExpirationDateValid && IsSecurityCodeValid;

        /// <summary>
        /// A new Payment on every read, holding the saved card's ids when editing.
        /// </summary>
        public Payment CreditCard => new Payment
        {
            Id = _payment?.Id,
            CustomerPaymentId = _payment?.CustomerPaymentId,
            PaymentMethodId = PaymentMethod.CREDIT_CARD,
            PaymentCard = new CreditCard
            {
                Number = CardNumber?.Replace(" ", string.Empty),
                SecurityCode = SecurityCode,
                CardType = CardType,
                ExpirationDate = GetExpirationDate()?.ToString("MM/yyyy", CultureInfo.InvariantCulture) ?? ExpirationDate
            }
        };

        private bool IsNumberUnchanged => IsEditing && CardNumber == _payment.PaymentCard?.Number;

        private bool IsNumberValid
        {
            get
            {
                var number = CardNumber?.Replace(" ", string.Empty) ?? string.Empty;
                var spec = GetCardSpec();
                return spec != null && number.All(char.IsDigit) && spec.NumberLengths.Contains(number.Length);
            }
        }

        private bool IsExpirationDateValid
        {
            get
            {
                var date = GetExpirationDate();
                return date != null && date.Value >= new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            }
        }

        private bool IsSecurityCodeValid
        {
            get
            {
                if (IsEditing && string.IsNullOrEmpty(SecurityCode))
                {
                    return true;
                }

                var length = IsNumberUnchanged
                    ? BillingMgr.GetSecurityCodeLength(_payment.PaymentCard)
                    : GetCardSpec()?.SecurityCodeLength;
                return SecurityCode != null && SecurityCode.All(char.IsDigit) && SecurityCode.Length == length;
            }
        }

        private IEnumerable<CreditCardSpec> CardSpecs =>
            BillingMgr.PaymentMethods.OfType<CreditCardPaymentMethod>().FirstOrDefault()?.Cards ?? Enumerable.Empty<CreditCardSpec>();

        private CreditCardSpec GetCardSpec()
        {
            var number = CardNumber?.Replace(" ", string.Empty);
            return string.IsNullOrEmpty(number) ? null : CardSpecs.FirstOrDefault(c => c.NumberPrefixes.Any(p => p.ConformsTo(number)));
        }

        /// <summary>
        /// The first day of the expiry month, or null when the text is not MM/YYYY or MM/YY.
        /// </summary>
        private DateTime? GetExpirationDate()
        {
            var parts = ExpirationDate?.Split('/');
            if (parts?.Length == 2
                && int.TryParse(parts[0].Trim(), out int month) && month >= 1 && month <= 12
                && int.TryParse(parts[1].Trim(), out int year))
            {
                if (parts[1].Trim().Length == 2)
                {
                    year += 2000;
                }

                if (year >= 1 && year <= 9999)
                {
                    return new DateTime(year, month, 1);
                }
            }

            return null;
        }

        private void SetField(ref string storage, string value, [CallerMemberName] string propertyName = "")
        {
            if (SetProperty(ref storage, value, propertyName))
            {
                RaisePropertyChanged(nameof(CardType));
                RaisePropertyChanged(nameof(CardImage));
                RaisePropertyChanged(nameof(IsCreditCardValid));
                UpdateBindings?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
