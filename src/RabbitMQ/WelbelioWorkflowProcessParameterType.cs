namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Typ parametru przetwarzania
    /// </summary>
    public enum WelbelioWorkflowProcessParameterType
    {
    }
}
