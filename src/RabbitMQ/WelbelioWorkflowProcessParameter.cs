using System;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Parametr przetwarzania
    /// </summary>
    public class WelbelioWorkflowProcessParameter
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Nazwa parametru definicji
        /// </summary>
        public string ProcessDefinitionParameterName { get; set; }

        /// <summary>
        /// Nazwa parametru akcji
        /// </summary>
        public string ActionParameterName { get; set; }

        /// <summary>
        /// Wartość Text
        /// </summary>
        public string ValueString { get; set; }

        /// <summary>
        /// Wartość Boolean
        /// </summary>
        public bool? ValueBoolean
        {
            // Derived from ValueInteger only; it cannot be set directly.
            get
            {
                if (this.ValueInteger.HasValue)
                {
                    // Only 1 counts as true; any other value is false, and null stays null.
                    return (this.ValueInteger.Value == 1);
                }
                return null;
            }
        }

        /// <summary>
        /// Wartość całkowita liczba (tak naprawde to jest boolean)
        /// </summary>
        public int? ValueInteger { get; set; }

        /// <summary>
        /// Wartość Mony (pod warunkiem że moze być więcej parametrów numerycznych??)
        /// </summary>
        public decimal? ValueNumeric { get; set; }

        /// <summary>
        /// Wartość data i czas
        /// </summary>
        public DateTime? ValueDateTime { get; set; }

        /// <summary>
        /// Czy wyjściowy
        /// </summary>
        public bool Out { get; set; }

        /// <summary>
        /// Typ 
        /// </summary>
        public WelbelioWorkflowProcessParameterType Type { get; set; }
    }
}
