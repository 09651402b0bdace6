/*
 * Reply for an access request. The caller sets each field, and getCmd serializes them as JSON.
 * MontarComando ignores its argument and returns this instance.
 */
using System.Text.Json;

namespace DriverFaceService.Facial.Comando
{
    public class ResponderAcessoLiberado : Comandos
    {        
        public string ret { get; set; }
        public bool result { get; set; }
        public int count { get; set; }
        public int logIndex { get; set; }
        public string cloudTime { get; set; }
        public int access { get; set; }      
        public string message { get; set; }
        public string voice { get; set; }
        public int fontSize { get; set; }
        /// <summary>
        /// Serialized as a three-element JSON array of 255s unless it is replaced.
        /// </summary>
        public int[] textColor { get; set; } = new int[]{ 255, 255, 255 };
        

        public override string getCmd()
        {
            return JsonSerializer.Serialize(this);
        }

        public override T MontarComando<T>(object o)
        {
            return (T)(object)this;
        }
    }
}
