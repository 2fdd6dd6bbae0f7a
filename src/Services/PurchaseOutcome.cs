/*
 * The four ways a purchase attempt can end, including unavailable.
 */
namespace IslandGolf.Services;

public enum PurchaseOutcome { Purchased, Cancelled, Failed, NotAvailable }
