/*
 * Identifies one pendency to remove; operation starts as "REMOVE_PENDENCY" and errorCode as 345,
 * each kept in a backing field that its setter can overwrite.
 */
namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class PendencyRemove
    {
        public int pendencyId { get; set; }
        private string _operation = "REMOVE_PENDENCY";
        private int _errorCode = 345;

        public string operation
        {
            get { return _operation; }
            set { _operation = value; }
        }

        public int errorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
    }
}
