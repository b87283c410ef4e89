/*
 * Loads name lists from a tab-separated text resource at injection and serves them by lowercase
 * type key. The first line is skipped as a header. Each later line with at least four fields files
 * its fourth field under its third, lowercased, and lines with fewer fields are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 7, true)]
public class NameRepository
{

    [NotNull] private readonly Dictionary<string, List<string>> NameLists = new Dictionary<string, List<string>>();

    [UsedImplicitly]
    [Inject]
    private void Init()
    {
        TextAsset nametable = (TextAsset)Resources.Load("backerdata/nametable", typeof (TextAsset));
        
        // A missing resource stops injection with an exception instead of leaving the lists empty.
        if(nametable == null) throw new NullReferenceException("Backerdata could not be read");

        if (nametable.text != null)
        {
            IEnumerable<string> lines = nametable.text.Split(new[] { '\n' }).Skip(1);
            foreach (string l in lines)
            {
                string[] split = l.Split(new char[] { '\t' });
                if (split.Length >= 4)
                {
                    string type = split[2].NN("?").ToLower();
                    string n = split[3];
                    if (!NameLists.ContainsKey(type)) NameLists.Add(type, new List<string>());
                    NameLists[type].NN("?").Add(n);
                }
            }
        }

        Debug.Log($"{NameLists.Values.Where(e => e != null).Sum(e => e.Count)} backer names read from file for {NameLists.Keys.Cat(", ")}.");
    }

    [CanBeNull]
    public List<string> NamesFor([NotNull] string typeName)
    {
        // The key is lowercased as it was on load, so lookups ignore case; an unknown type returns
        // null.
        if (NameLists.ContainsKey(typeName.ToLower()))
        {
            return NameLists[typeName.ToLower()];
        }
        return null;
    }

}
