using System;
using System.Threading;
using DemoShell.ViewModel;

namespace DemoShell.Examples
{
    /// <summary>
    /// Does the part of the view that the Silverlight plug-in would host: reads People from the
    /// real MainViewModel, selects a person, edits it and runs UndoPerson.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var viewModel = new MainViewModel();
            for (int i = 0; i < 100 && viewModel.People.Count == 0; i++)
                Thread.Sleep(100);
            if (viewModel.People.Count == 0)
            {
                Console.WriteLine("No people loaded: is the server running?");
                return;
            }
            foreach (var person in viewModel.People)
            {
                Console.WriteLine("{0} {1}", person.FirstName, person.LastName);
                foreach (var contact in person.Contacts)
                    Console.WriteLine("    {0}, {1}", contact.Phone, contact.Address);
            }
            viewModel.SelectedPerson = 0;
            Console.WriteLine("Selected: {0}", viewModel.CurrentPerson.FirstName);
            viewModel.CurrentPerson.FirstName = "Edited";
            Console.WriteLine("Edited: {0}", viewModel.CurrentPerson.FirstName);
            viewModel.UndoPerson.Execute(null);
            Console.WriteLine("After UndoPerson: {0}", viewModel.CurrentPerson.FirstName);
        }
    }
}
