/*
 * Seeds a user's component shelf with a fixed catalogue of Grasshopper components grouped under
 * section titles, and tops up older shelves when the catalogue grows. Apply checks the shelf's
 * stored revision, then passes each entry to Add. Add skips any entry the shelf already holds,
 * finds or creates the section by title, and appends the new item. The two panel entries are
 * captured recipes rather than plain component references, so they are told apart by label instead
 * of by id alone. The revision stamped at the end is the only state that stops the catalogue from
 * being applied again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Jalvolix
{
    /// <summary>
    /// Holds no state of its own. All state lives in the ShelfLibrary passed in, so repeated calls
    /// on one library are governed only by its CatalogRevision.
    /// </summary>
    public static class BuiltInCatalog
    {
        // Bump this whenever the catalogue changes, so existing shelves gain the
        // additions. Shelves at the current revision are never touched.
        public const int Revision = 1;

        /// <summary>
        /// Adds any catalogue entries missing from an existing shelf; nothing is
        /// added to a shelf that has already reached this revision.
        /// </summary>
        public static bool Apply(ShelfLibrary library)
        {
            // Leaves the shelf exactly as it is when its stored revision is equal or higher. For
            // example, a shelf stamped 1 against Revision 1 returns false at once, and items the
            // user deleted are not restored.
            if (library.CatalogRevision >= Revision) return false;

            // Each call below stands alone. An entry already present anywhere on the shelf, in any
            // section, is skipped and left where it is. On a shelf lacking a section, the first
            // call naming that title creates it at the end of the list, so the order of titles
            // here decides the order of sections created in this pass.
            Add(library, "Parameters and lists", "Data", "8ec86459-bf01-4409-baee-174d0d2b13d0", "Grasshopper");
            Add(library, "Parameters and lists", "Geometry", "ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278", "Grasshopper");
            Add(library, "Parameters and lists", "Curve", "d5967b9f-e8ee-436b-a8ad-29fdcecf32d5", "Grasshopper");
            Add(library, "Parameters and lists", "Number", "3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312", "Grasshopper");
            Add(library, "Parameters and lists", "Integer", "2e3ab970-8545-46bb-836c-1c11e5610bce", "Grasshopper");
            // Panel entries carry preset text and are stored as captured recipes. Their labels
            // become "Panel · 0" and "Panel · 0-1", and the existence test compares that label as
            // well as the id.
            Add(library, "Parameters and lists", "Panel", "59e0b89a-e487-49f8-bab8-b5bab16be14c", "Grasshopper", "0");
            // Passes the same id as the line above but different text. The label comparison is
            // what keeps this panel distinct from the "0" panel, so both are added.
            Add(library, "Parameters and lists", "Panel", "59e0b89a-e487-49f8-bab8-b5bab16be14c", "Grasshopper", "0-1");
            // For plain entries the last argument becomes the item's Notes. Add never looks the id
            // up, so the entry is added whether or not that plugin is installed.
            Add(library, "Parameters and lists", "Param Viewer", "72a29b54-2e48-474b-a400-d2124c4edf79", "Grasshopper");
            Add(library, "Parameters and lists", "Button", "a8b97322-2d53-47cd-905e-b932c3ccd74e", "Grasshopper");
            Add(library, "Parameters and lists", "Boolean Toggle", "2e78987b-9dfb-42a2-8b76-3923ac8bd91a", "Grasshopper");
            Add(library, "Parameters and lists", "List Item", "59daf374-bc21-4a5e-8282-5504fb7ae9ae", "Math Components");
            Add(library, "Parameters and lists", "Shift List", "4fdfe351-6c07-47ce-9fb9-be027fb62186", "Math Components");
            Add(library, "Parameters and lists", "List Length", "1817fd29-20ae-4503-b542-f0fb651e67d7", "Math Components");
            Add(library, "Parameters and lists", "Sort List", "6f93d366-919f-4dda-a35e-ba03dd62799b", "Math Components");
            Add(library, "Parameters and lists", "Partition List", "5a93246d-2595-4c28-bc2d-90657634f92a", "Math Components");
            Add(library, "Parameters and lists", "Last Index", "ae0b49b9-7ab6-4f95-9483-c6ab3a14b186", "Pufferfish");
            Add(library, "Parameters and lists", "List Indices", "897afe1d-03df-42c4-8291-af4dcebeca4d", "Pufferfish");
            Add(library, "Parameters and lists", "Tree Statistics", "99bee19d-588c-41a0-b9b9-1d00fb03ea1a", "Math Components");
            Add(library, "Parameters and lists", "Explode Tree", "74cad441-2264-45fe-a57d-85034751208a", "Grasshopper");
            Add(library, "Parameters and lists", "Split Tree", "d8b1e7ac-cd31-4748-b262-e07e53068afc", "Grasshopper");
            Add(library, "Parameters and lists", "Tree Branch", "3a710c1e-1809-4e19-8c15-82adce31cd62", "Math Components");
            Add(library, "Parameters and lists", "Branch by Index", "dd6ae81c-7dcc-42f0-ad53-267a30ad679b", "CORE.Toolbox.Grasshopper");
            Add(library, "Parameters and lists", "Shift To Depth", "4e394574-0fa4-48bb-b251-3ebd8a15c16f", "eleFront");
            Add(library, "Parameters and lists", "Merge", "3cadddef-1e2b-4c09-9390-0e8f78f7609f", "Math Components");
            Add(library, "Parameters and lists", "Entwine", "c9785b8e-2f30-4f90-8ee3-cca710f82402", "Math Components");
            // Titles are matched with ordinal, case-sensitive string equality. "Trees and Logic"
            // would therefore open a second section instead of joining this one.
            Add(library, "Trees and logic", "Graft Tree", "87e1d9ef-088b-4d30-9dda-8a7448a17329", "Grasshopper");
            Add(library, "Trees and logic", "Flatten Tree", "f80cfe18-9510-4b89-8301-8e58faf423bb", "Grasshopper");
            Add(library, "Trees and logic", "Unflatten Tree", "b8e2aa8f-8830-4ee1-bb59-613ea279c281", "Grasshopper");
            Add(library, "Trees and logic", "Match Tree", "46372d0d-82dc-4acb-adc3-25d1fde04c4e", "Grasshopper");
            Add(library, "Trees and logic", "Propagate Ancestor", "e6028f35-f968-4b34-95a3-48d2fecf3100", "treesloth01");
            Add(library, "Trees and logic", "Deconstruct Path", "df6d9197-9a6e-41a2-9c9d-d2221accb49e", "Math Components");
            Add(library, "Trees and logic", "Path Mapper", "f9b89a46-bc5d-4f7a-9a6f-134f93ac3af9", "Grasshopper");
            Add(library, "Trees and logic", "Clean Tree", "071c3940-a12d-4b77-bb23-42b5d3314a0d", "Grasshopper");
            Add(library, "Trees and logic", "Flip Matrix", "41aa4112-9c9b-42f4-847e-503b9d90e4c7", "Grasshopper");
            Add(library, "Trees and logic", "Stream Filter", "eeafc956-268e-461d-8e73-ee05c6f72c01", "Grasshopper");
            Add(library, "Trees and logic", "Stream Gate", "71fcc052-6add-4d70-8d97-cfb37ea9d169", "Grasshopper");
            Add(library, "Trees and logic", "Value List", "00027467-0d24-4fa7-b178-8dc0ac5f42ec", "Grasshopper");
            Add(library, "Trees and logic", "Create Set", "98c3c63a-e78a-43ea-a111-514fcf312c95", "Math Components");
            Add(library, "Trees and logic", "Member Index", "3ff27857-b988-417a-b495-b24c733dbd00", "Math Components");
            Add(library, "Trees and logic", "Cull Pattern", "008e9a6f-478a-4813-8c8a-546273bc3a6b", "Math Components");
            Add(library, "Trees and logic", "Cull Index", "501aecbb-c191-4d13-83d6-7ee32445ac50", "Math Components");
            Add(library, "Trees and logic", "Dispatch", "d8332545-21b2-4716-96e3-8559a9876e17", "Math Components");
            Add(library, "Trees and logic", "Mass Boolean", "c4f0bc72-6a60-4483-b8b6-a8f2cb2fa15a", "froGH");
            Add(library, "Trees and logic", "Larger Than", "30d58600-1aab-42db-80a3-f1ea6c4269a0", "Math Components");
            Add(library, "Trees and logic", "Smaller Than", "ae840986-cade-4e5a-96b0-570f007d4fc0", "Math Components");
            Add(library, "Trees and logic", "Equality", "5db0fb89-4f22-4f09-a777-fa5e55aed7ec", "Math Components");
            Add(library, "Trees and logic", "Similarity", "40177d8a-a35c-4622-bca7-d150031fe427", "Math Components");
            Add(library, "Trees and logic", "Duplicate Data", "dd8134c0-109b-4012-92be-51d843edfff7", "Math Components");
            Add(library, "Trees and logic", "Repeat Data", "c40dc145-9e36-4a69-ac1a-6d825c654993", "Math Components");
            Add(library, "Trees and logic", "Deconstruct Domain", "825ea536-aebb-41e9-af32-8baeb2ecb590", "Math Components");
            // A recipe item built from the same component does not count as present for a plain
            // entry, because the existence test excludes recipes when no panel text is given. Such
            // a shelf still receives the plain item.
            Add(library, "Numbers and domains", "Construct Domain", "d1a28e95-cf96-4936-bf34-8bf142d731bf", "Math Components");
            Add(library, "Numbers and domains", "Bounds", "f44b92b0-3b5b-493a-86f4-fd7408c3daf3", "Math Components");
            Add(library, "Numbers and domains", "Remap Numbers", "2fcc2743-8339-4cdf-a046-a1f17439191d", "Math Components");
            Add(library, "Numbers and domains", "Symmetric Domain", "fa118de4-0330-41ac-b2a0-d32a4f8963ed", "Heteroptera");
            Add(library, "Numbers and domains", "Min / Max", "7c9d9882-545d-434b-9850-2f3c6b01296b", "Heteroptera");
            Add(library, "Numbers and domains", "Series", "e64c5fb1-845c-4ab1-8911-5f338516ba67", "Math Components");
            Add(library, "Numbers and domains", "Degrees", "0d77c51e-584f-44e8-aed2-c2ddf4803888", "Math Components");
            Add(library, "Numbers and domains", "Radians", "a4cd2751-414d-42ec-8916-476ebf62d7fe", "Math Components");
            Add(library, "Numbers and domains", "Addition", "a0d62394-a118-422d-abb3-6af115c75b25", "Math Components");
            Add(library, "Numbers and domains", "Subtraction", "9c007a04-d0d9-48e4-9da3-9ba142bc4d46", "Math Components");
            Add(library, "Numbers and domains", "Multiplication", "ce46b74e-00c9-43c4-805a-193b69ea4a11", "Math Components");
            Add(library, "Numbers and domains", "Division", "9c85271f-89fa-4e9f-9f4a-d75802120ccc", "Math Components");
            Add(library, "Numbers and domains", "Negative", "a3371040-e552-4bc8-b0ff-10a840258e88", "Math Components");
            Add(library, "Numbers and domains", "Absolute", "28124995-cf99-4298-b6f4-c75a8e379f18", "Math Components");
            Add(library, "Numbers and domains", "Mass Addition", "5b850221-b527-4bd6-8c62-e94168cd6efa", "Math Components");
            Add(library, "Numbers and domains", "Average", "7986486c-621a-48fb-8f27-a28a22c91cc9", "Math Components");
            Add(library, "Numbers and domains", "Clean Number", "1e54f476-d28e-40fa-b095-a396e34c47bd", "Parakeet");
            Add(library, "Numbers and domains", "Odd & Even Numbers", "7947c84f-e744-4909-b95c-f9d32f6c0661", "Pufferfish");
            Add(library, "Numbers and domains", "Concatenate", "2013e425-8713-42e2-a661-b57e78840337", "Math Components");
            Add(library, "Numbers and domains", "Match Text", "3756c55f-95c3-442c-a027-6b3ab0455a94", "Math Components");
            // Group items are ignored by the existence test, so a group whose id happens to match
            // one of these entries does not block it.
            Add(library, "Planes and vectors", "XY Plane", "17b7152b-d30d-4d50-b9ef-c9fe25576fc2", "Vector Components");
            Add(library, "Planes and vectors", "XZ Plane", "8cc3a196-f6a0-49ea-9ed9-0cb343a3ae64", "Vector Components");
            Add(library, "Planes and vectors", "YZ Plane", "fad344bc-09b1-4855-a2e6-437ef5715fe3", "Vector Components");
            Add(library, "Planes and vectors", "Line + Line", "d788ad7f-6d68-4106-8b2f-9e55e6e107c0", "Vector Components");
            Add(library, "Planes and vectors", "Plane Fit", "33bfc73c-19b2-480b-81e6-f3523a012ea6", "Vector Components");
            Add(library, "Planes and vectors", "Plane Normal", "cfb6b17f-ca82-4f5d-b604-d4f69f569de3", "Vector Components");
            Add(library, "Planes and vectors", "Deconstruct Plane", "3cd2949b-4ea8-4ffb-a70c-5c380f9f46ea", "Vector Components");
            Add(library, "Planes and vectors", "Plane Origin", "75eec078-a905-47a1-b0d2-0934182b1e3d", "Vector Components");
            Add(library, "Planes and vectors", "Align Plane", "e76040ec-3b91-41e1-8e00-c74c23b89391", "Vector Components");
            Add(library, "Planes and vectors", "Rotate Plane", "f6f14b09-6497-4564-8403-09e4eb5a6b82", "Vector Components");
            Add(library, "Planes and vectors", "Plane Offset", "3a0c7bda-3d22-4588-8bab-03f57a52a6ea", "Vector Components");
            Add(library, "Planes and vectors", "Flip Plane", "c73e1ed0-82a2-40b0-b4df-8f10e445d60b", "Vector Components");
            Add(library, "Planes and vectors", "Unit X", "79f9fbb3-8f1d-4d9a-88a9-f7961b1012cd", "Vector Components");
            Add(library, "Planes and vectors", "Unit Y", "d3d195ea-2d59-4ffa-90b1-8b7ff3369f69", "Vector Components");
            Add(library, "Planes and vectors", "Unit Z", "9103c240-a6a9-4223-9b42-dbd19bf38e2b", "Vector Components");
            Add(library, "Planes and vectors", "Amplitude", "6ec39468-dae7-4ffa-a766-f2ab22a2c62e", "Vector Components");
            Add(library, "Planes and vectors", "Reverse", "d5788074-d75d-4021-b1a3-0bf992928584", "Vector Components");
            Add(library, "Planes and vectors", "Deconstruct Vector", "a50fcd4a-cf42-4c3f-8616-022761e6cc93", "Vector Components");
            Add(library, "Planes and vectors", "Vector Display", "2a3f7078-2e25-4dd4-96f7-0efb491bd61c", "Vector Components");
            // Labels are copied verbatim into the item's Name. Plain duplicates are found by id
            // alone, so a user renaming a shelf item does not make it reappear after a revision
            // bump.
            Add(library, "Points", "Deconstruct", "9abae6b7-fa1d-448c-9209-4a8155345841", "Vector Components");
            Add(library, "Points", "Construct Point", "3581f42a-9592-4549-bd6b-1c0fc39d067b", "Vector Components");
            Add(library, "Points", "To Polar", "61647ba2-31eb-4921-9632-df81e3286f7d", "Vector Components");
            Add(library, "Points", "Sort Along Curve", "59aaebf8-6654-46b7-8386-89223c773978", "Vector Components");
            Add(library, "Points", "Point Groups", "81f6afc9-22d9-49f0-8579-1fd7e0df6fa6", "Vector Components");
            Add(library, "Points", "Cull Duplicates", "6eaffbb2-3392-441a-8556-2dc126aa8910", "Vector Components");
            // The name is kept exactly as given, casing included. Only the label shown on the
            // shelf is affected.
            Add(library, "Points", "removeDuplicatePts", "5e2f9e3f-d467-46f6-870c-6fa7cd01e1ed", "Kangaroo2 Components");
            Add(library, "Points", "ParPointCP", "58c9439f-bd59-4169-973a-c07398b022a1", "Impala");
            Add(library, "Points", "ParCurveCP", "36712bfc-7336-491e-9e4c-e3a1455bb856", "Impala");
            Add(library, "Points", "ParMeshCP", "fbfc1bea-e875-4996-973c-cb94865796d6", "Impala");
            Add(library, "Points", "Point List", "cc14daa5-911a-4fcc-8b3b-1149bf7f2eeb", "Curve Components");
            Add(library, "Points", "Distance", "93b8e93d-f932-402c-b435-84be04d87666", "Vector Components");
            // Plain entries store only the id, label and plugin note, with no captured settings,
            // unlike the panel recipes.
            Add(library, "Curves", "Line", "4c4e56eb-2f04-43f9-95a3-cc46a14f495a", "Curve Components");
            Add(library, "Curves", "Line SDL", "4c619bc9-39fd-4717-82a6-1e07ea237bbe", "Curve Components");
            Add(library, "Curves", "Arc", "bb59bffc-f54c-4682-9778-f6c3fe74fce3", "Curve Components");
            Add(library, "Curves", "Circle", "807b86e3-be8d-4970-92b5-f8cdcb45b06b", "Curve Components");
            Add(library, "Curves", "Circle CNR", "d114323a-e6ee-4164-946b-e4ca0ce15efa", "Curve Components");
            Add(library, "Curves", "Rectangle", "d93100b6-d50b-40b2-831a-814659dc38e3", "Curve Components");
            Add(library, "Curves", "PolyLine", "71b5b089-500a-4ea6-81c5-2f960441a0e8", "Curve Components");
            Add(library, "Curves", "Interpolate", "2b2a4145-3dff-41d4-a8de-1ea9d29eef33", "Curve Components");
            Add(library, "Curves", "Explode", "afb96615-c59a-45c9-9cac-e27acb1c7ca0", "Curve Components");
            Add(library, "Curves", "Join Curves", "8073a420-6bec-49e3-9b18-367f6fd76ac3", "Curve Components");
            Add(library, "Curves", "Flip Curve", "22990b1f-9be6-477c-ad89-f775cd347105", "Curve Components");
            Add(library, "Curves", "Extend Curve", "62cc9684-6a39-422e-aefa-ed44643557b9", "Curve Components");
            Add(library, "Curves", "Close Curve", "d7e8bbd8-c7fd-4640-a594-4554c6a4670f", "Pufferfish");
            Add(library, "Curves", "Length", "c75b62fa-0a33-4da7-a5bd-03fd0068fd93", "Curve Components");
            Add(library, "Curves", "End Points", "11bbd48b-bb0a-4f1b-8167-fa297590390d", "Curve Components");
            Add(library, "Curves", "Curve Middle", "ccc7b468-e743-4049-891f-299432545898", "Curve Components");
            Add(library, "Curves", "Point On Curve", "7f6a9d34-0470-4bb7-aadd-07496bcbe572", "Curve Components");
            Add(library, "Curves", "Divide Curve", "2162e72e-72fc-4bf8-9459-d4d82fa8aa14", "Vector Components");
            Add(library, "Curves", "SplitAtCorners", "74953dd1-9af7-4736-983c-f258302de692", "Kangaroo2 Components");
            Add(library, "Curves", "Shatter", "2ad2a4d4-3de1-42f6-a4b8-f71835f35710", "Curve Components");
            Add(library, "Curves", "Offset Curve", "1a38d325-98de-455c-93f1-bca431bc1243", "Curve Components");
            Add(library, "Curves", "Planar", "5816ec9c-f170-4c59-ac44-364401ff84cd", "Curve Components");
            Add(library, "Curves", "removeDuplicateLines", "5b882297-9063-439e-82b9-70961f743c5d", "Kangaroo2 Components");
            Add(library, "Curves", "Bounding Rectangle", "22f0d53c-5673-456d-bdef-1c7085693481", "Pufferfish");
            Add(library, "Surfaces", "Bounding Box", "0bb3d234-9097-45db-9998-621639c87d3b", "Surface Components");
            Add(library, "Surfaces", "Deconstruct Brep", "8d372bdc-9800-45e9-8a26-6e33c5253e21", "Surface Components");
            Add(library, "Surfaces", "Brep Wireframe", "ac750e41-2450-4f98-9658-98fef97b01b2", "Surface Components");
            Add(library, "Surfaces", "Polygon Center", "59e94548-cefd-4774-b3de-48142fc783fb", "Curve Components");
            Add(library, "Surfaces", "Area", "86b28a7e-94d9-4791-8306-e13e10d5f8d5", "Surface Components");
            Add(library, "Surfaces", "Volume", "7c0523e8-79c9-45a2-8777-cf0d46bc5432", "Surface Components");
            Add(library, "Surfaces", "Boundary Surfaces", "d51e9b65-aa4e-4fd6-976c-cef35d421d05", "Surface Components");
            Add(library, "Surfaces", "Loft", "a7a41d0a-2188-4f7a-82cc-1a2c4e4ec850", "Surface Components");
            Add(library, "Surfaces", "Offset Surface", "b2345234-fae4-4aea-9a12-f96abe075d70", "Pufferfish");
            Add(library, "Surfaces", "Brep Join", "1addcc85-b04e-46e6-bd4a-6f6c93bf7efd", "Surface Components");
            Add(library, "Surfaces", "Cap Holes", "b648d933-ddea-4e75-834c-8f6f3793e311", "Surface Components");
            Add(library, "Surfaces", "Merge Faces", "d6b43673-55dd-4e2f-95c4-6c69a14513a6", "Surface Components");
            // Notes records the plugin string per item, so items within one section can name
            // different sources.
            Add(library, "Meshes", "Mesh Explode", "4373a3f7-7b9a-4379-bb16-a760ba0dde4f", "MeshEdit Components");
            Add(library, "Meshes", "Deconstruct Mesh", "ba2d8f57-0738-42b4-b5a5-fe4d853517eb", "Surface Components");
            Add(library, "Meshes", "Face Normals", "cb4ca22c-3419-4962-a078-ad4ff7f1f929", "Surface Components");
            Add(library, "Meshes", "Face Boundaries", "0b4ac802-fc4a-4201-9c66-0078b837c1eb", "Surface Components");
            Add(library, "Meshes", "Mesh Edges", "2b9bf01d-5fe5-464c-b0b3-b469eb5f2efb", "Surface Components");
            Add(library, "Meshes", "Mesh Area", "bd02ca11-f570-45d4-932c-3c7469902267", "MeshEdit Components");
            Add(library, "Meshes", "Mesh Volume", "a8395a34-6153-4357-b4d5-76e68364b9d8", "MeshEdit Components");
            Add(library, "Meshes", "Simple Mesh", "c3f9cea5-6fd4-4db5-959b-08cd08ed9fe1", "Surface Components");
            Add(library, "Meshes", "Offset Mesh", "190d3566-6d9c-42c8-8dbb-23cf72ab0651", "Pufferfish");
            Add(library, "Meshes", "Mesh Join", "4bc9dbbf-fec8-4348-a3af-e33e7edc8e7b", "Surface Components");
            Add(library, "Meshes", "Mesh WeldVertices", "f1f51397-fc4b-44cf-b4b0-0ab80a80a6e1", "MeshEdit Components");
            Add(library, "Meshes", "Mesh Flip", "3b6151d3-7907-4d4a-8761-d7d6ea2bf32c", "MeshEdit Components");
            Add(library, "Meshes", "Combine&Clean", "2491e794-8360-4317-b0ad-4950f6e0906a", "Kangaroo2 Components");
            Add(library, "Meshes", "Weaverbird's Vertices Component", "3e563215-b163-4843-4c37-e1512b636ecc", "Weaverbird");
            Add(library, "Meshes", "Weaverbird's Naked boundary", "919a9141-c43e-417c-3838-c1ad637291b9", "Weaverbird");
            Add(library, "Meshes", "Weaverbird's Mesh Edges", "4098ecba-299a-1ced-9ce4-86835dae21c9", "Weaverbird");
            Add(library, "Meshes", "Weaverbird's Mesh From Lines (Weave Back)", "01533bee-a0ac-42f7-8426-5662fbe2d928", "Weaverbird");
            Add(library, "Meshes", "MeshCorners", "c8b01cec-6dd9-460b-b43f-254314ffdc2e", "Kangaroo2 Components");
            Add(library, "Display", "Colour Swatch", "9c53bac0-ba66-40bd-8154-ce9829b9db1a", "Grasshopper");
            Add(library, "Display", "Gradient", "6da9f120-3ad0-4b6e-9fe0-f8cde3a649b7", "Grasshopper");
            Add(library, "Display", "Custom Preview", "537b0419-bbc2-4ff4-bf08-afe526367b2c", "Grasshopper");
            Add(library, "Display", "Text Tag", "3b220754-4114-4170-b6c3-b286b86ed524", "Grasshopper");
            Add(library, "Display", "Group", "874eebe7-835b-4f4f-9811-97e031c41597", "Grasshopper");
            Add(library, "Display", "Ungroup", "a45f59c8-11c1-4ea7-9e10-847061b80d75", "Grasshopper");
            Add(library, "Transforms", "Extrude", "962034e9-cc27-4394-afc4-5c16e3447cf9", "Surface Components");
            Add(library, "Transforms", "Move", "e9eb1dcf-92f6-4d4d-84ae-96222d60f56b", "Transform Components");
            Add(library, "Transforms", "Rotate", "b7798b74-037e-4f0c-8ac7-dc1043d093e0", "Transform Components");
            Add(library, "Transforms", "Orient", "378d0690-9da0-4dd1-ab16-1d15246e7c22", "Transform Components");
            Add(library, "Transforms", "Scale", "4d2a06bd-4b0f-4c65-9ee0-4220e4c01703", "Transform Components");
            Add(library, "Transforms", "Mirror", "f12daa2f-4fd5-48c1-8ac3-5dea476912ca", "Transform Components");
            Add(library, "Transforms", "Project", "23285717-156c-468f-a691-b242488c06a6", "Transform Components");
            Add(library, "Transforms", "Transform", "610e689b-5adc-47b3-af8f-e3a32b7ea341", "Transform Components");
            Add(library, "Tools", "Solver", "313490f5-8e38-4dde-9e9a-05e4d739b35d", "Kangaroo2 Components");
            Add(library, "Tools", "ZombieSolver", "4408343b-577e-4fd8-96ff-df7549189186", "Kangaroo2 Components");
            Add(library, "Tools", "Show", "0ed5e67d-539d-480e-88cb-d81fa795d66c", "Kangaroo2 Components");
            Add(library, "Tools", "Stripper", "c8514ca2-3243-487a-becc-c07a4083db94", "Kangaroo2 Components");
            Add(library, "Tools", "Unroller", "dca330b6-f705-4d5e-b9d4-ea90c915ddaf", "Kangaroo2 Components");
            // A new entry added to this list only reaches existing shelves if Revision is also
            // raised, because Apply skips shelves already at the current revision.
            Add(library, "Additional", "Shift Paths", "2d61f4e0-47c5-41d6-a41d-6afa96ee63af", "Grasshopper");
            Add(library, "Additional", "Angle", "b464fccb-50e7-41bd-9789-8438db9bea9f", "Vector Components");
            Add(library, "Additional", "Naked Vertices", "f6fe728a-5e0d-4224-a12d-92d80150df7f", "NGon_RH8");
            Add(library, "Additional", "Gene pool", "21553c44-ea62-475e-a8bb-62b2a3ee5ca5", "Galapagos");
            Add(library, "Additional", "Gene pool controller", "b98efeeb-d07c-4d86-9c83-24244283066e", "Heteroptera");
            Add(library, "Additional", "Surface", "deaf8653-5528-4286-807c-3de8b8dad781", "Grasshopper");
            Add(library, "Additional", "Plane", "4f8984c4-7c7a-4d69-b0a2-183cbb330d20", "Grasshopper");
            Add(library, "Additional", "Evaluate curve", "fc6979e4-7e91-4508-8e05-37c680779751", "Curve Components");
            Add(library, "Additional", "Evaluate surface", "353b206e-bde5-4f02-a913-b3b8a977d4b9", "Surface Components");
            Add(library, "Additional", "Text entity", "79a2eb73-658a-41a1-99e6-c12fe3357de0", "Grasshopper");
            Add(library, "Additional", "Clockwise", "c67d52e7-7dd7-4785-a4bc-bd7af57790d1", "Sasquatch");
            Add(library, "Additional", "ShiftMatch", "cf253c7b-4597-4eb1-b82d-35c77505929c", "eleFront");
            Add(library, "Additional", "Center (heteroptera)", "3c5edcba-b7a5-4710-b076-4b19a7080a2b", "Heteroptera");
            Add(library, "Additional", "Tween curve", "139619d2-8b18-47b6-b3b9-bf4fec0d6eb1", "Curve Components");
            Add(library, "Additional", "Curve proximity", "6b7ba278-5c9d-42f1-a61d-6209cbd44907", "Curve Components");
            Add(library, "Additional", "Mesh Brep", "60e7defa-8b21-4ee1-99aa-a9223d6134ff", "Surface Components");
            Add(library, "Additional", "Unify Windings", "f2f8ba8b-822c-4e11-9ece-60b7aca4785f", "NGon_RH8");
            Add(library, "Additional", "Power of 10", "2ebb82ef-1f90-4ac9-9a71-1fe0f4ef7044", "Math Components");
            Add(library, "Additional", "Flip Surface", "c3d1f2b8-8596-4e8d-8861-c28ba8ffb4f4", "Surface Components");
            Add(library, "Additional", "WarpWeft", "cb7c0f04-123f-4b12-8f81-583b9fc793be", "Kangaroo2 Components");
            Add(library, "Additional", "Data Input", "d8033e3f-8387-4ffc-ab99-929218e8c740", "IO Components");
            Add(library, "Additional", "Data Output", "dcd23728-8e0e-4241-94b3-7cc3985031dd", "IO Components");
            Add(library, "Additional", "Fit Circle", "be52336f-a2e1-43b1-b5f5-178ba489508a", "Curve Components");
            // The stamp is written only after every entry has been considered. The result reports
            // that the catalogue ran, not that anything was added: a shelf already holding every
            // entry still returns true and is stamped.
            library.CatalogRevision = Revision; return true;
        }

        /// <summary>
        /// Adds one catalogue entry unless an equivalent item already exists, changing
        /// library.Sections and the chosen section in place.
        /// </summary>
        private static void Add(ShelfLibrary library, string sectionName, string name, string id,
            string plugin, string panelText = null)
        {
            // An id string that is not a valid GUID makes this throw a FormatException, which
            // aborts Apply partway through. Entries added earlier stay, CatalogRevision is not
            // updated, and the next call runs the whole list again.
            Guid guid = new Guid(id);
            // Plain entries use the name as is, while panel entries append their text. For
            // example, name "Panel" with text "0-1" gives "Panel · 0-1".
            string label = panelText == null ? name : name + " · " + panelText;
            // Scans every item in every section. Without panel text, a match is any non-group,
            // non-recipe item with the same id. With panel text, a match needs the same id and the
            // exact label, so panels differing only in text are separate entries.
            bool exists = library.Sections.SelectMany(s => s.Items).Any(i =>
                !i.IsGroup && i.ComponentId == guid && (panelText == null ? !i.IsRecipe : i.Name == label));
            if (exists) return;

            // If several sections share the title, the first one wins. A missing section is
            // created and appended at the end of Sections.
            ShelfSection section = library.Sections.FirstOrDefault(s => s.Title == sectionName);
            if (section == null) { section = new ShelfSection { Title = sectionName }; library.Sections.Add(section); }
            // Built for the plain case. For panel entries it is discarded and replaced below.
            ShelfItem item = new ShelfItem { ComponentId = guid, Name = label, Notes = plugin };
            if (panelText != null)
            {
                // A throwaway panel, never placed in a document. Its attributes and preset text
                // are set before Recipes.Capture turns it into a shelf item.
                GH_Panel seed = new GH_Panel();
                seed.CreateAttributes();
                seed.UserText = panelText;
                item = Recipes.Capture(seed);
                // Capture's own name and notes are overwritten, so the item carries the label the
                // existence test looks for on later runs. The plugin argument is not kept for
                // panels.
                item.Name = label;
                item.Notes = "QuickConnection panel · " + panelText;
            }
            // The item is appended after existing ones, so new entries land at the end of a
            // section the user may already have reordered.
            section.Items.Add(item);
        }
    }
}
