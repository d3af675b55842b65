namespace Halfling.TreeData
{
    /// <summary>Provides formatting routines for tree structured files.</summary>
    public interface IFormatter
    {
        /// <summary>Formats a <b>TreeFile</b>.</summary>
        /// <param name="node">A <b>TreeFile</b> to format; it must not be
        /// null.</param>
        /// <param name="insignificant1">One or more insignificant tokens at
        /// the end of the file; it must not be null</param>
        void Format(TreeFile node, ref Token insignificant1);

        /// <summary>Formats an empty <b>List</b>.</summary>
        /// <param name="node">An empty <b>List</b> to format, it must not be
        /// null.</param>
        /// <param name="colon">Whether or not the list has a terminating
        /// colon.</param>
        /// <param name="insignificant1">Zero or more insignificant tokens
        /// after the list in the file; it must not be null.</param>
        void Format(ListEx node, ref bool colon, ref Token insignificant1);

        /// <summary>Formats a <b>ListedReference</b>, that is, a
        /// <b>ListedNode</b> that is an unassigned reference.</summary>
        /// <param name="node">A <b>ListedReference</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">One or more insignificant
        /// tokens in the "hole" of the reference; it must not be
        /// null.</param>
        /// <param name="insignificant2">One or more insignificant
        /// tokens after the reference in the file, but not after
        /// the terminating comma; it must not be
        /// null.</param>
        /// <param name="comma">Whether or not the reference has a
        /// terminating comma.</param>
        void Format(ListedReference node, ref Token insignificant1, ref Token insignificant2, ref bool comma);

        /// <summary>Formats a <b>ListedList</b>, that is, a
        /// <b>ListedNode</b> that is an assigned sublist.</summary>
        /// <param name="node">A <b>ListedList</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant
        /// tokens after the list in the file, but not after the
        /// terminating comma (if one exists); it must not be
        /// null.</param>
        /// <param name="comma">Whether or not the list has a
        /// terminating comma.</param>
        void Format(ListedList node, ref Token insignificant1, ref bool comma);

        /// <summary>Formats a <b>ListedGroup</b>, that is, a
        /// <b>ListedNode</b> that is an assigned subgroup of an
        /// inheritance list.</summary>
        /// <param name="node">A <b>ListedGroup</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant
        /// tokens after the group in the file, but not after the
        /// terminating comma (if one exists); it must not be
        /// null.</param>
        /// <param name="comma">Whether or not the group has a
        /// terminating comma.</param>
        void Format(ListedGroup node, ref Token insignificant1, ref bool comma);

        /// <summary>Formats a <b>ListedField</b>, that is, a
        /// <b>ListedNode</b> that is an assigned data-field.</summary>
        /// <param name="node">A <b>ListedField</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant
        /// tokens in the "hole" of the field; it must not be
        /// null.</param>
        /// <param name="comma">Whether or not the field has a
        /// terminating comma.</param>
        void Format(ListedField node, ref Token insignificant1, ref bool comma);

        /// <summary>Formats a <b>ListedDummy</b>, that is, a
        /// <b>ListedNode</b> that is an unassigned data-field.</summary>
        /// <param name="node">A <b>ListedDummy</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">One or more insignificant
        /// tokens after the dummy in the file, but not after
        /// the terminating comma; it must not be
        /// null.</param>
        /// <param name="comma">Whether or not the dummy has a
        /// terminating comma.</param>
        void Format(ListedDummy node, ref Token insignificant1, ref bool comma);

        /// <summary>Formats a <b>List</b>.</summary>
        /// <param name="node">A <b>List</b> to format; it must not be
        /// null.</param>
        /// <param name="bodyInsignificants">An array containing several
        /// arrays of insignificant tokens in the body of the file, the
        /// first of which appears after the opening parenthesis, and the last
        /// of which appears before the closing parenthesis (all arrays but
        /// the last will also be followed by a comma); none of the arrays
        /// may be null.</param>
        void Format(List node, Token[] bodyInsignificants);

        /// <summary>Formats an <b>InheritenceReference</b>, that is, an
        /// unassigned reference to a subgroup of an inheritance list.</summary>
        /// <param name="node">An <b>InheritenceReference</b> to format,
        /// it must not be null.</param>
        /// <param name="insignificant1">One or more insignificant
        /// tokens in the "hole" of the reference; it must not be
        /// null.</param>
        /// <param name="comma">Whether or not the reference has a
        /// terminating comma.</param>
        void Format(InheritenceReference node, ref Token insignificant1, ref bool comma);

        /// <summary>Formats an <b>InheritenceList</b>, that is, an inheritance
        /// list that does not have any explicit sublists.</summary>
        /// <param name="node">An <b>InheritenceList</b> to format,
        /// it must not be null.</param>
        /// <param name="insignificant1">One or more insignificant
        /// tokens after the list in the file, but not after the
        /// terminating comma; it must not be
        /// null.</param>
        /// <param name="bodyInsignificants">An array containing several
        /// arrays of insignificant tokens in the body of the file, the
        /// first of which appears after the opening parenthesis, and the last
        /// of which appears before the closing parenthesis (all arrays but
        /// the last will also be followed by a comma); none of the arrays
        /// may be null.</param>
        void Format(InheritenceList node, ref Token insignificant1, Token[] bodyInsignificants);

        /// <summary>Formats an empty <b>Group</b>.</summary>
        /// <param name="node">An empty <b>Group</b> to format, it must not be
        /// null.</param>
        /// <param name="colon">Whether or not the group has a
        /// terminating colon.</param>
        /// <param name="insignificant1">Zero or more insignificant tokens
        /// after the group in the file; it must not be null.</param>
        void Format(GroupEx node, ref bool colon, ref Token insignificant1);

        /// <summary>Formats a <b>GroupedReference</b>, that is, a
        /// <b>GroupedNode</b> that is an unassigned reference.</summary>
        /// <param name="node">A <b>GroupedReference</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero of more insignificant
        /// tokens before the name of the reference in the file; it must not
        /// be null.</param>
        /// <param name="insignificant2">Zero or more insignificant
        /// tokens in the "hole" of the reference, that is, between the
        /// name and the definition; it must not be null.</param>
        /// <param name="insignificant3">Zero or more insignificant
        /// tokens after the reference in the file, but not after
        /// the terminating semicolon; it must not be
        /// null.</param>
        /// <param name="insignificant4">Zero or more insignificant
        /// tokens in the definition of the reference, that is between the
        /// equals sign and the type name; it must not be null.</param>
        /// <param name="semicolon">Whether or not the reference has a
        /// terminating semicolon.</param>
        void Format(GroupedReference node, ref Token insignificant1, ref Token insignificant2, 
            ref Token insignificant3, ref Token insignificant4, ref bool semicolon);

        /// <summary>Formats a <b>GroupedList</b>, that is, a
        /// <b>GroupedNode</b> that is an assigned sublist.</summary>
        /// <param name="node">A <b>GroupedList</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant tokens
        /// before the name in the file; it must not be null.</param>
        /// <param name="equals">Zero or more insignificant tokens between
        /// the name and the equals; it must not be null.</param>
        /// <param name="insignificant2">Zero or more insignificant tokens
        /// in the definition of the group, that is between the
        /// equals sign and the type name; it must not be null.</param>
        /// <param name="insignificant3">Zero or more insignificant
        /// tokens after the list in the file, but not after the
        /// terminating semicolon (if one exists); it must not be
        /// null.</param>
        /// <param name="semicolon">Whether or not the list has a
        /// terminating semicolon.</param>
        void Format(GroupedList node, ref Token insignificant1, ref Token equals,
            ref Token insignificant2, ref Token insignificant3, ref bool semicolon);

        /// <summary>Formats a <b>GroupedGroup</b>, that is, a
        /// <b>GroupedNode</b> that is an assigned group.</summary>
        /// <param name="node">A <b>GroupedGroup</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant tokens
        /// before the name in the file; it must not be null.</param>
        /// <param name="equals">Zero or more insignificant tokens between
        /// the name and the equals; it must not be null.</param>
        /// <param name="insignificant2">Zero or more insignificant tokens
        /// in the definition of the group, that is between the
        /// equals sign and the type name; it must not be null.</param>
        /// <param name="insignificant3">Zero or more insignificant
        /// tokens after the group in the file, but not after the
        /// terminating semicolon (if one exists); it must not be
        /// null.</param>
        /// <param name="semicolon">Whether or not the group has a
        /// terminating semicolon.</param>
        void Format(GroupedGroup node, ref Token insignificant1, ref Token equals,
            ref Token insignificant2, ref Token insignificant3, ref bool semicolon);

        /// <summary>Formats a <b>GroupedField</b>, that is, a
        /// <b>GroupedNode</b> that is an assigned data-field.</summary>
        /// <param name="node">A <b>GroupedField</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant
        /// tokens in the "hole" of the field; it must not be
        /// null.</param>
        /// <param name="insignificant2">Zero or more insignificant
        /// tokens in after the name of the field, but before the equals
        /// sign or the field's definition in the file;
        /// it must not be null.</param>
        /// <param name="insignificant3">Zero or more insignificant
        /// tokens after the field in the file, but not after
        /// the terminating semicolon (if one exists); it must not be
        /// null.</param>
        /// <param name="semicolon">Whether or not the field has a
        /// terminating semicolon.</param>
        void Format(GroupedField node, ref Token insignificant1, ref Token insignificant2,
            ref Token insignificant3, ref bool semicolon);

        /// <summary>Formats a <b>GroupedDummy</b>, that is, a
        /// <b>GroupedNode</b> that is an unassigned data-field.</summary>
        /// <param name="node">A <b>GroupedDummy</b> to format, it must not be
        /// null.</param>
        /// <param name="insignificant1">Zero or more insignificant
        /// tokens before the name in the file; it must not be
        /// null.</param>
        /// <param name="semicolon">Whether or not the dummy has a
        /// terminating semicolon.</param>
        void Format(GroupedDummy node, ref Token insignificant1, ref bool semicolon);

        /// <summary>Formats a <b>Group</b>.</summary>
        /// <param name="node">A <b>Group</b> to format; it must not be
        /// null.</param>
        /// <param name="bodyInsignificants">An array containing several
        /// arrays of insignificant tokens in the body of the file, the
        /// first of which appears after the opening brace, and the last
        /// of which appears before the closing brace (all arrays but
        /// the last will also be followed by a semicolon); none of the arrays
        /// may be null.</param>
        void Format(Group node, Token[] bodyInsignificants);
    }
}
