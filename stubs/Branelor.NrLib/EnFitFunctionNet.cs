// Stand-in for Branelor.NrLib (the maker's library, not served): EnFitFunctionNet, the curve a fit uses.
namespace Branelor.NrLib
{
    public enum EnFitFunctionNet
    {
        /// <summary>y = A2 + (A1 - A2) / (1 + (x / x0)^p), coefficients { A1, A2, x0, p }.</summary>
        FF_LOGISTIC
    }
}
