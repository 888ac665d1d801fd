/*
 * Throttles retries while offline. OffLine counts failures and OnLine resets the count. Check
 * allows every call up to a count of 5. From 6 to 30 it advances the count and allows only when
 * the new count is a multiple of 5, so 9 becomes 10 and passes. It allows every call from 31 to
 * 60. Above 60 it advances the count and allows only multiples of 30.
 */
namespace Com.Valrara.Common.Util
{
    public class OffLineCheck
    {
        public int _OffLineTimes;
        public bool Check()
        {
            if (_OffLineTimes > 5 && _OffLineTimes <= 30)
            {
                _OffLineTimes++;
                if (_OffLineTimes % 5 != 0)
                {
                    return false;
                }
            }
            else if (_OffLineTimes > 60)
            {
                _OffLineTimes++;
                if (_OffLineTimes % 30 != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void OffLine()
        {
            _OffLineTimes++;
        }
        public void OnLine()
        {
            _OffLineTimes = 0;
        }

    }
}
