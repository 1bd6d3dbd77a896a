#if WINDOWS_PHONE
namespace System
{
    public interface ICloneable
    {
        object Clone();
    }

}
#endif
