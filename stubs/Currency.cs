// Stand-in for the maker's currency libraries: a currency with its format, the operating
// currency, and the binder that forwards a host's currency switches to a subscribed control.
using System;
using System.Globalization;
using eci.stg.common.currency;
using eci.stg.common.currency.models;
using eci.stg.common.currency.ports;

namespace eci.stg.common.currency.models
{
    public enum CurrencyType
    {
        Unknown,
        Operating,
        Transaction,
    }

    public class CurrencyEventArgs : EventArgs
    {
        public CurrencyEventArgs(Currency oNewCurrency)
        {
            NewCurrency = oNewCurrency;
        }

        public Currency NewCurrency { get; }
    }
}

namespace eci.stg.common.currency
{
    public class Currency
    {
        private static Currency _oOperatingCurrency;

        /// <summary>
        /// A currency formats money with its own symbol, in the machine culture's number format.
        /// </summary>
        public Currency(string strCode, string strSymbol)
        {
            Code = strCode;
            NumberFormatInfo oFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            oFormat.CurrencySymbol = strSymbol;
            FormatProvider = oFormat;
        }

        public string Code { get; }

        public IFormatProvider FormatProvider { get; }

        /// <summary>
        /// The machine culture's currency unless the host sets another.
        /// </summary>
        public static Currency OperatingCurrency
        {
            get
            {
                if (_oOperatingCurrency == null)
                {
                    _oOperatingCurrency = new Currency(RegionInfo.CurrentRegion.ISOCurrencySymbol, CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol);
                }
                return _oOperatingCurrency;
            }
            set { _oOperatingCurrency = value; }
        }
    }
}

namespace eci.stg.common.currency.ports
{
    public interface ICurrencyChangedEventSubscriber
    {
        CurrencyType CurrencyType { get; }

        void CurrencyChangedEventHandler(object sender, CurrencyEventArgs e);
    }
}

namespace eci.stg.common
{
    /// <summary>
    /// Makes a currency the current one for its using block; Dispose restores the previous one.
    /// </summary>
    public sealed class CurrencyContext : IDisposable
    {
        private readonly Currency _oPrevious;

        public CurrencyContext(Currency oCurrency)
        {
            _oPrevious = Current;
            Current = oCurrency;
        }

        public static Currency Current { get; private set; }

        public void Dispose()
        {
            Current = _oPrevious;
        }
    }
}

namespace eci.stg.ui.currency.models
{
    /// <summary>
    /// Forwards each currency change of the subscriber's type until Unbind.
    /// </summary>
    public class CurrencyChangedEventBinder
    {
        private static event Action<CurrencyType, CurrencyEventArgs> CurrencyChanged;

        private readonly ICurrencyChangedEventSubscriber _oSubscriber;

        public CurrencyChangedEventBinder(ICurrencyChangedEventSubscriber oSubscriber)
        {
            _oSubscriber = oSubscriber;
            CurrencyChanged += Forward;
        }

        /// <summary>
        /// The host calls this when the user switches the currency of a type.
        /// </summary>
        public static void OnCurrencyChanged(CurrencyType enmType, Currency oNewCurrency)
        {
            CurrencyChanged?.Invoke(enmType, new CurrencyEventArgs(oNewCurrency));
        }

        public void Unbind()
        {
            CurrencyChanged -= Forward;
        }

        private void Forward(CurrencyType enmType, CurrencyEventArgs e)
        {
            if (enmType == _oSubscriber.CurrencyType)
            {
                _oSubscriber.CurrencyChangedEventHandler(this, e);
            }
        }
    }
}
