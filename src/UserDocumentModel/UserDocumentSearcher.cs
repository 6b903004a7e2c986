/*
 * Searches a user document subtree for items whose value matches a query. A query of letters
 * followed by a colon limits matching to items of that name. The text is matched as a regex when
 * it starts with "/", as a wildcard pattern when it holds "*" or "?", and otherwise as
 * case-insensitive whole-value equality.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lorvivo.XmlDataEntry.UserDocumentModel
{
    public class SearchResult
    {
        private UserDocumentModelItem _item;

        public SearchResult(UserDocumentModelItem item)
        {
            _item = item;
        }

        public UserDocumentModelItem Item
        {
            get { return _item; }
        }
    }

    class SearchTerm
    {
        private readonly string _field;
        private readonly string _value;
        private Regex _regex;

        public SearchTerm(string field, string value)
        {
            _field = field;
            _value = value;
            // "/abc" becomes the unanchored, case-insensitive regex "abc". An invalid pattern
            // leaves Regex null, so the term falls back to plain equality with the whole text,
            // slash included.
            if (value.StartsWith("/") && value.Length > 0)
            {
                try
                {
                    _regex = new Regex(value.Substring(1), RegexOptions.IgnoreCase);
                }
                catch (Exception)
                {
                    _regex = null;
                }
            }
            else if (_value.Contains("*") || _value.Contains("?"))
            {
                // '*' = wildcard any number
                // '?' = any single character
                // Other characters are escaped, so they match only themselves.
                var pattern = "^" + Regex.Escape(_value);
                pattern = pattern.Replace(@"\*", ".*");
                pattern = pattern.Replace(@"\?", ".");
                pattern += "$";

                try
                {
                    _regex = new Regex(pattern, RegexOptions.IgnoreCase);
                }
                catch (Exception)
                {
                    _regex = null;
                }
            }
        }

        public string Field
        {
            get { return _field; }
        }

        public string Value
        {
            get { return _value; }
        }

        public Regex Regex
        {
            get { return _regex; }
        }
    }

    public class UserDocumentSearcher
    {
        private List<SearchTerm> _terms;
        private List<SearchResult> _results;

        /// <summary>
        /// Each call discards earlier terms and results; Results is null until the first call.
        /// </summary>
        public void Search(UserDocumentModelItem item, string text)
        {
            _terms = new List<SearchTerm>();
            _results = new List<SearchResult>();

            ParseQuery(text);

            InternalSearch(item);
        }

        private void ParseQuery(string text)
        {
            // "name:smith" gives field "name" and value "smith"; text starting with a non-letter,
            // e.g. "a b:c", is searched whole. Only one term is ever produced.
            var regex = new Regex(@"^([a-zA-Z]+):(.*)");
            var match = regex.Match(text);

            if (match.Success)
            {
                _terms.Add(new SearchTerm(match.Groups[1].Value, match.Groups[2].Value));
            }
            else
            {
                _terms.Add(new SearchTerm(null, text));
            }
        }

        private void InternalSearch(UserDocumentModelItem item)
        {
            // Items without a value are not matched, but their children are still searched.
            if (item.Value != null)
            {
                foreach (var term in _terms)
                {
                    // Field names compare case-insensitively against the item's Name; an empty
                    // field matches every item.
                    if (string.IsNullOrEmpty(term.Field) || string.Compare(item.Name, term.Field, true) == 0)
                    {
                        var value = item.Value;
                        // A failed regex still tries plain equality, so at most one result is
                        // added per item and term.
                        if (term.Regex != null && term.Regex.IsMatch(value))
                        {
                            _results.Add(new SearchResult(item));
                        }
                        else if (string.Compare(value, term.Value, true) == 0)
                        {
                            _results.Add(new SearchResult(item));
                        }
                    }
                }
            }
            foreach (var child in item.Items)
            {
                InternalSearch(child);
            }
        }

        public List<SearchResult> Results
        {
            get { return _results; }
        }
    }
}
