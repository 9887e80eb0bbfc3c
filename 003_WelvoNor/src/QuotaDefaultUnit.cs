/*
 * Three quota units, MB, GB and TB, with implicit values 0, 1 and 2.
 */
namespace WelvoNor
{
    public enum QuotaDefaultUnit
    {
        QuotaMB, QuotaGB, QuotaTB
    }
}
