/*
 * Exception type carrying only a message, for configuration errors.
 */
namespace Resto.Front.Api.KitchenOrderUpdater
{
    using System;

    public class CalvaraConfigurationException : Exception
    {
        public CalvaraConfigurationException(string message)
            : base(message)
        {
        }
    }
}
