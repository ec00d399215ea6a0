/*
 * Defines the sender-plus-args callback signature used for cache disk events.
 */
namespace CYDAVIK.CacheServices.V1.Events
{
    public delegate void CacheEventHandler(object sender, CacheEventArgs e);
}
