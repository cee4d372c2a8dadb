using System.Collections.Generic;


namespace Eco.Welbeto.Rules
{
    public class Entities
    {
        public enum TextualType { rules, confirm, deny, notification }

        public class TextualResource
        {
            public string NameFullPath { get; set; }
            public string Resource { get; set; }
            public TextualType Id { get; set; }
            public string ShortName { get; set; }
        }

        public class AcceptanceStorage
        {
            public string Info = "Please do not edit this internal file. It stores rules acceptances data.";
            public List<int> ListUsers { get; set; } = new List<int>();
        }
    }
}
