/*
 * Lists each network card's id, name and address kind. Given a card id as the first argument, it
 * makes that card fixed and then automatic, checking the card after each step, and a null reply
 * from MakeFixed or MakeAutomatic means success.
 */
using System;
using System.Net.NetworkInformation;
using Fenvavia;

static string Kind(bool? isFixed) => isFixed == null ? "cannot tell" : isFixed.Value ? "fixed" : "automatic";

foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
    Console.WriteLine(card.Id + ": " + FixedIp.AdapterName(card.Id) + ", " + Kind(FixedIp.IsFixed(card.Id)));
if (args.Length == 0) return;

string id = args[0];
Console.WriteLine("MakeFixed: " + (FixedIp.MakeFixed(id) ?? "done"));
Console.WriteLine("IsFixed: " + Kind(FixedIp.IsFixed(id)));
Console.WriteLine("MakeAutomatic: " + (FixedIp.MakeAutomatic(id) ?? "done"));
Console.WriteLine("IsFixed: " + Kind(FixedIp.IsFixed(id)));
