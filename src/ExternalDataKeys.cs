/*
 * Gathers constant string keys for external order data, plus one configured value, the
 * employee-meals payment type name, which must be supplied when an instance is built.
 */
using JetBrains.Annotations;
namespace Resto.Front.Api.KitchenOrderUpdater
{
    public class ExternalDataKeys
    {
        public const string CashNumberKey = "ORDER_CASH_NUMBER";
        public const string KitchenOrderCreateTimeKey = "CreateTime";
        public const string OrderStatusKey = "ORDER_STATUS";
        public const string RevisionKey = "ORDER_REVISION";
        public const string TotalScreenFlagKey = "ORDER_TOTAL_SCREEN";
        public const string TotalTimeStampKey = "TotalTimeStamp";
        public const string WriteOffNameKey = "WRITEOFF_NAME";
        public const string WriteOffPaymentTypeNameKey = "WriteOffPaymentTypeName";
        public const string SaveTimeKey = "SaveTime";
        public const string OpenForPaymentTimeKey = "OpenForPaymentTime";
        public const string PaymentTimeKey = "PaymentTime";
        public const string IsPaymentTerminalKey = "IsPaymentTerminal";
        public const string IsSkipCarKey = "IsSkipCarKey";
        public const string OrderOpenTimeStampKey = "OrderOpenTimeStamp";
        public const string CallButtonClickTimeStampKey = "CallButtonClickTimeStamp";
        public const string ComboTagsOrderItemKey = "ComboTag";
        /// <summary>
        /// This is the only instance member, so it is the only value that differs between instances
        /// and the only one the JSON startup log entry shows, since Json.NET skips const fields.
        /// </summary>
        public readonly string EmployeeMealsPaymentTypeName;
        public const string PrintedItemsCountKey = "PrintedItemsCount";
        public const string DeletedPrintedItemsCountKey = "DeletedPrintedItemsCount";

        /// <summary>
        /// Null, empty or whitespace-only names throw ArgumentException, so a missing
        /// EmployeeMealsPaymentTypeName setting aborts startup before the updater is registered.
        /// </summary>
        public ExternalDataKeys([NotNull] string employeeMealsPaymentTypeName)
        {
            if (string.IsNullOrWhiteSpace(employeeMealsPaymentTypeName))
            {
                throw new System.ArgumentException("Value cannot be null or whitespace.", nameof(employeeMealsPaymentTypeName));
            }
            EmployeeMealsPaymentTypeName = employeeMealsPaymentTypeName;
        }
    }
}
