/*
 * Two variants of BooleanToIntegerBaseConverter that differ only in the SetValue they supply: true
 * for one and false for the other.
 */
namespace Valdaro.Controls
{
    public class BooleanToIntegerConverter : BooleanToIntegerBaseConverter
    {
        protected override bool SetValue
        {
            get { return true; }
        }
    }//end-class

    public class BooleanFalseToIntegerConverter : BooleanToIntegerBaseConverter
    {
        protected override bool SetValue
        {
            get { return false; }
        }
    }//end-class
}//end-namespace
