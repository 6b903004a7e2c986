/*
 * Resolves the selector and field paths of a unique constraint against the template model tree
 * instead of an XML instance. A small recursive-descent parser reads a subset of XPath: steps
 * separated by "/", ".", names, "*" wildcards, "@" attributes and "|" alternatives. It moves a
 * current item down through the children as each step is read. The nested Context keeps the text,
 * offset and current item, and lets each parse rule backtrack through Enter. ResolveConstraint
 * runs the selector from a scope, then runs a field navigator from each selected item and gathers
 * what the fields reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class TemplateModelNavigator
    {
        /// <summary>
        /// Collects every item a path ends on, across all "|" alternatives and wildcard branches.
        /// Enter restores offset and current item on failure but never removes entries from this
        /// list.
        /// </summary>
        private readonly List<ITemplateModelItem> _matches = new List<ITemplateModelItem>();
        private Context _context;
        private readonly ITemplateModelItem _baseItem;

        public TemplateModelNavigator(ITemplateModelItem baseItem)
        {
            _baseItem = baseItem;
        }

        public IList<ITemplateModelItem> Matches => _matches;

        public static IList<ITemplateModelItem> ResolveConstraint(ITemplateModelItem scope, string selector, string field)
        {
            List<ITemplateModelItem> matches = new List<ITemplateModelItem>();

            TemplateModelNavigator selectorNavigator = new TemplateModelNavigator(scope);

            if (selectorNavigator.ResolveSelector(selector))
            {
                foreach (ITemplateModelItem selectedItem in selectorNavigator.Matches)
                {
                    TemplateModelNavigator fieldNavigator = new TemplateModelNavigator(selectedItem);
                    if (fieldNavigator.ResolveField(field))
                    {
                        matches.AddRange(fieldNavigator.Matches);
                    }
                }

                return matches;
            }
            else
            {
                return matches;
            }
        }

        /// <summary>
        /// Valid only after a resolve call has created _context.
        /// </summary>
        public ITemplateModelItem CurrentItem => _context.CurrentItem;

        #region "Resolve"

        public bool ResolveSelector(string selector)
        {
            // Each resolve starts a fresh context at offset 0 with the base item as current item.
            _context = new Context(selector, _baseItem);
            return _context.Enter(ParseSelector);
        }

        private bool ResolveField(string field)
        {
            _context = new Context(field, _baseItem);
            return _context.Enter(ParseField);
        }

        #endregion

        #region "Selector parsing"

        private bool ParseSelector()
        {
            // Alternatives joined by "|" each restart from the scope item, because Enter restores
            // the item only on failure and keeps the item the previous path reached on success.
            if (TryParseSelectorPath())
            {
                while (TryParse("|"))
                {
                    _context.CurrentItem = _baseItem;
                    if (!_context.Enter(TryParseSelectorPath)) return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region "Field parsing"

        private bool ParseField()
        {
            if(TryParseFieldPath())
            {
                while(TryParse("|"))
                {
                    _context.CurrentItem = _baseItem;
                    if (!_context.Enter(TryParseFieldPath)) return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region "Selector and field parsing"

        private bool TryParseSelectorPath()
        {
            if(TryParse(".//"))
            {
                throw new NotImplementedException();
            }
            else if(_context.Enter(TryParseStep))
            {
                while(TryParse("/"))
                {
                    if (!_context.Enter(TryParseStep)) return false;
                }
                // The item reached after the last step is the match for this alternative, so "a/b"
                // adds child b of child a of the base.
                _matches.Add(_context.CurrentItem);
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool TryParseFieldPath()
        {
            if (TryParse(".//"))
            {
                throw new NotImplementedException();
            }

            // Greedily consumes leading "step/" pieces. For "b/c" the first pass reads "b/" and
            // moves to b. The second pass reads "c", finds no "/" and is rolled back to b, so the
            // step after the loop reads "c" again and matches it.
            while(_context.Enter(TryParseNamedStepSeparator))
            {
            }

            if (_context.Enter(TryParseStep))
            {
                _matches.Add(_context.CurrentItem);
                return true;
            }
            else if(TryParse("@") && _context.Enter(TryParseNameTest))
            {
                Navigate(_context.Token, TemplateModelItemType.Attribute);
                _matches.Add(_context.CurrentItem);
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool TryParseNamedStepSeparator()
        {
            // Succeeds only when a step is followed by "/"; otherwise the enclosing Enter rolls
            // back both the step's text and any move it made.
            if (_context.Enter(TryParseStep))
            {
                if (TryParse("/"))
                {
                    return true;
                }
            }

            return false;
        }

        private bool TryParseStep()
        {
            // A "." step keeps the current item.
            if (TryParse("."))
            {
                return true;
            }
            else if (_context.Enter(TryParseNameTest))
            {
                // Token holds the text consumed by the name test just completed, such as "b" or
                // "*".
                string name = _context.Token;

                Navigate(name);

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool TryParseNameTest()
        {
            // QName is tried first; the "*" and "prefix:*" branches below are wildcards, which
            // Navigate takes as any child.
            if (_context.Enter(TryParseQName))
            {
                return true;
            }
            else if (TryParse("*"))
            {
                return true;
            }
            else if (_context.Enter(TryParseNCName))
            {
                if (TryParse(":"))
                {
                    TryParse("*");

                    return true;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        private bool TryParseQName()
        {
            if (_context.Enter(TryParsePrefixedName))
            {
                return true;
            }
            else if (_context.Enter(TryParseUnprefixedName))
            {
                return true;
            }

            return false;
        }

        private bool TryParsePrefixedName()
        {
            if (_context.Enter(TryParsePrefix) && TryParse(":") && _context.Enter(TryParseLocalPart))
            {
                return true;
            }

            return false;
        }

        private bool TryParsePrefix()
        {
            return _context.Enter(TryParseNCName);
        }

        private bool TryParseLocalPart()
        {
            return _context.Enter(TryParseNCName);
        }

        private bool TryParseUnprefixedName()
        {
            return _context.Enter(TryParseLocalPart);
        }

        #endregion

        #region "Terminals"

        private bool TryParseNCName()
        {
            // \G anchors each match at the current offset. r1 takes one name-start character and
            // r2 one further name character, so a name is one r1 match followed by as many r2
            // matches as fit.
            Regex r1 = new Regex(@"\G(:|[A-Z]|_|[a-z]|[\u00C0-\u00D6]|[\u00D8-\u00F6]|[\u00F8-\u02FF]|[\u0370-\u037D]|[\u037F-\u1FFF]|[\u200C-\u200D]|[\u2070-\u218F]|[\u2C00-\u2FEF]|[\u3001-\uD7FF]|[\uF900-\uFDCF]|[\uFDF0-\uFFFD]|[\uD800-\uDB7F][\uDC00-\uDFFF])");
            Regex r2 = new Regex(@"\G(:|[A-Z]|_|[a-z]|[\u00C0-\u00D6]|[\u00D8-\u00F6]|[\u00F8-\u02FF]|[\u0370-\u037D]|[\u037F-\u1FFF]|[\u200C-\u200D]|[\u2070-\u218F]|[\u2C00-\u2FEF]|[\u3001-\uD7FF]|[\uF900-\uFDCF]|[\uFDF0-\uFFFD]|[\uD800-\uDB7F][\uDC00-\uDFFF]|-|\.|[0-9]|\xB7|[\u0300-\u036F]|[\u203F-\u2040])");

            if(this.TryParse(r1))
            {
                while(this.TryParse(r2))
                {
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool TryParse(Regex regex)
        {
            // Matching with a start offset keeps \G at that position, so the regex cannot skip
            // ahead in the text.
            Match match = regex.Match(_context.Text, _context.Offset);
            if(match.Success)
            {
                _context.Offset += match.Groups[0].Length;
                return true;
            }

            return false;
        }

        private bool TryParse(string s)
        {
            // The length check comes first so that Substring never runs past the end of the text;
            // at offset 5 of a 6-character text, a two-character literal fails without reading.
            if (_context.Offset + s.Length <= _context.Text.Length && _context.Text.Substring(_context.Offset, s.Length) == s)
            {
                _context.Offset += s.Length;
                return true;
            }

            return false;
        }

        #endregion

        #region "Navigation"

        private void Navigate(string step, TemplateModelItemType type = TemplateModelItemType.Element)
        {
            // Any name test ending in "*" is a wildcard, whether "*" alone or a prefixed one.
            if (step.EndsWith("*"))
            {
                NavigateWildcard(type);
                return;
            }

            // Outside wildcards the type argument is not consulted, and the first child whose Name
            // equals the step is taken. A step naming no child throws instead of failing the
            // parse, so Enter cannot backtrack past it.
            foreach (ITemplateModelItem item in _context.CurrentItem.Items)
            {
                if (item.Name == step)
                {
                    _context.CurrentItem = item;
                    return;
                }
            }

            throw new Exception();
        }

        /// <summary>
        /// A wildcard reaches every child element, or every attribute after "@". The rest of the
        /// path, up to the next "|", is resolved from each child but the last by a navigator of its
        /// own whose matches are added here; this one goes on from the last child.
        /// </summary>
        private void NavigateWildcard(TemplateModelItemType type)
        {
            List<ITemplateModelItem> children = new List<ITemplateModelItem>();
            foreach (ITemplateModelItem item in _context.CurrentItem.Items)
            {
                if (item.ItemType == type) children.Add(item);
            }

            if (children.Count == 0) throw new Exception();

            string rest = _context.Text.Substring(_context.Offset).Split('|')[0];
            for (int i = 0; i < children.Count - 1; i++)
            {
                TemplateModelNavigator branch = new TemplateModelNavigator(children[i]);
                if (branch.ResolveField("." + rest))
                {
                    // A field step tried first as "step/" comes here twice; each match is kept once.
                    _matches.AddRange(branch.Matches.Where(m => !_matches.Contains(m)));
                }
            }
            _context.CurrentItem = children[children.Count - 1];
        }

        #endregion

        #region Nested type: Context

        private class Context
        {
            private readonly string _text;
            private int _offset;
            private ITemplateModelItem _currentItem;
            private readonly Stack<int> _offsetStack = new Stack<int>();
            private readonly Stack<ITemplateModelItem> _itemStack = new Stack<ITemplateModelItem>();
            private string _token;

            public Context(string text, ITemplateModelItem scope)
            {
                _text = text;
                _offset = 0;
                _currentItem = scope;
            }

            public int Offset
            {
                get { return _offset; }
                set { _offset = value; }
            }

            public ITemplateModelItem CurrentItem
            {
                get { return _currentItem; }
                set { _currentItem = value; }
            }

            public string Text => _text;

            public string Token => _token;

            /// <summary>
            /// Saves offset and current item, runs the rule, and on success records the consumed
            /// text as Token and keeps the new position; on failure both are restored. Nested calls
            /// use the stacks in last-in, first-out order, so each rule undoes only its own work.
            /// </summary>
            public bool Enter(Func<bool> func)
            {
                _offsetStack.Push(_offset);
                _itemStack.Push(_currentItem);

                if (func.Invoke())
                {
                    int prevOffset = _offsetStack.Pop();
                    // Token is overwritten on every successful Enter, nested ones included, so it
                    // must be read right after the Enter it belongs to.
                    _token = this.Text.Substring(prevOffset, _offset - prevOffset);
                    _itemStack.Pop();
                    return true;
                }
                else
                {
                    _offset = _offsetStack.Pop();
                    _currentItem = _itemStack.Pop();
                    return false;
                }
            }

            public override string ToString()
            {
                return $"Context: Text={Text}; Offset={Offset}; Remaining={Text.Substring(Offset)}";
            }
        }

        #endregion
    }
}
