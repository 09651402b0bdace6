/*
 * Biometry entry holding a manufacturer string, an integer security level and template strings.
 */
using System.Collections.Generic;

namespace DriverFaceBrimeno.Entity.Pendencys
{
    public class UpdateBiometry
    {
        public string manufacturer { get; set; }
        public int biometrySecurityLevel { get; set; }
        public List<string> templateList { get; set; }
    }
}
